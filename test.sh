#!/usr/bin/env bash
# 构建、启动服务（./start.sh），再运行 tests/ 的全部测试。
set -euo pipefail
cd "$(dirname "$0")"
./start.sh
dotnet test tests/PayWeb.Tests -nologo -v q
