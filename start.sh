#!/usr/bin/env bash
# 构建并启动 PayWeb：Redis、MariaDB（订单库）、替身服务、mono-fastcgi-server4 + nginx，均在 127.0.0.1 上。
# 用法: ./start.sh          构建并启动，打印服务地址
#       ./start.sh stop     停止本脚本启动的进程
set -euo pipefail
top=$(cd "$(dirname "$0")" && pwd)
run=${PAYWEB_RUN:-/tmp/payweb}
web_port=${PAYWEB_PORT:-8080}
fcgi_port=${PAYWEB_FCGI_PORT:-9000}
standin_port=${STANDIN_PORT:-8090}
db_port=${PAYWEB_DB_PORT:-3306}
export MONO_IOMAP=all
mkdir -p "$run"

stop() {
  [ -f "$run/nginx.pid" ] && nginx -c "$run/nginx.conf" -s stop 2>/dev/null || true
  for p in fcgi standin; do [ -f "$run/$p.pid" ] && kill "$(cat "$run/$p.pid")" 2>/dev/null || true; rm -f "$run/$p.pid"; done
}
if [ "${1:-}" = stop ]; then stop; exit 0; fi
stop

echo "== 构建"
dotnet build "$top/src/PayWeb/PayWeb.csproj" -nologo -v q
[ -d "$top/stubs/StandIn" ] && dotnet build "$top/stubs/StandIn" -nologo -v q -o "$run/standin"

echo "== Redis"
redis-cli -p 6379 ping >/dev/null 2>&1 || redis-server --port 6379 --bind 127.0.0.1 --daemonize yes --dir "$run" --save '' >/dev/null

echo "== MariaDB"
if ! mariadb-admin --protocol=tcp -h127.0.0.1 -P"$db_port" -upayweb -ppayweb ping >/dev/null 2>&1; then
  if [ ! -d "$run/db/mysql" ]; then
    mariadb-install-db --no-defaults --user=root --datadir="$run/db" --auth-root-authentication-method=normal >"$run/db-init.log" 2>&1
  fi
  (setsid mariadbd --no-defaults --user=root --datadir="$run/db" --socket="$run/db.sock" --port="$db_port" --bind-address=127.0.0.1 \
     --pid-file="$run/db.pid" </dev/null >"$run/db.log" 2>&1 &)
  for i in $(seq 60); do mariadb-admin --socket="$run/db.sock" -uroot ping >/dev/null 2>&1 && break; sleep 1; done
  mariadb --socket="$run/db.sock" -uroot -e "CREATE DATABASE IF NOT EXISTS payweb CHARACTER SET utf8mb4;
    CREATE USER IF NOT EXISTS 'payweb'@'127.0.0.1' IDENTIFIED BY 'payweb'; CREATE USER IF NOT EXISTS 'payweb'@'localhost' IDENTIFIED BY 'payweb';
    GRANT ALL ON payweb.* TO 'payweb'@'127.0.0.1'; GRANT ALL ON payweb.* TO 'payweb'@'localhost'; FLUSH PRIVILEGES;"
fi
for f in "$top"/src/DAL/*.sql; do
  [ -f "$f" ] && mariadb --protocol=tcp -h127.0.0.1 -P"$db_port" -upayweb -ppayweb payweb < "$f"
done

if [ -f "$run/standin/StandIn.dll" ]; then
  echo "== 替身服务 127.0.0.1:$standin_port"
  cd "$top/stubs/StandIn"
  nohup dotnet "$run/standin/StandIn.dll" "$standin_port" </dev/null >"$run/standin.log" 2>&1 &
  echo $! >"$run/standin.pid"
  cd "$top"
fi

echo "== Web 服务"
# 演示配置：RefundSpecial 读取程序目录下的 WeiXinRefund{设备号}.config 与其证书
cp "$top/stubs/StandIn/data/WeiXinRefund0101.config" "$top/src/PayWeb/"
mkdir -p "$top/src/PayWeb/cert" && cp "$top/stubs/StandIn/data/cert/wx_demo.p12" "$top/src/PayWeb/cert/"
cd "$top/src/PayWeb"
nohup fastcgi-mono-server4 /applications=/:"$top/src/PayWeb/" /socket=tcp:127.0.0.1:"$fcgi_port" </dev/null >"$run/fcgi.log" 2>&1 &
echo $! >"$run/fcgi.pid"
cd "$top"
cat >"$run/nginx.conf" <<NGINX
worker_processes 1; pid $run/nginx.pid; error_log $run/nginx.err;
events { worker_connections 256; }
http {
  access_log $run/nginx.access; client_body_temp_path $run; fastcgi_temp_path $run; fastcgi_read_timeout 300;
  server {
    listen 127.0.0.1:$web_port;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME $top/src/PayWeb\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$fcgi_port;
    }
  }
}
NGINX
nginx -c "$run/nginx.conf"
for i in $(seq 90); do
  curl -sf -m 10 -d '' "http://127.0.0.1:$web_port/EvroLin.asmx/PayHandShake" >/dev/null 2>&1 && break; sleep 1
done
curl -sf -m 10 -d '' "http://127.0.0.1:$web_port/EvroLin.asmx/PayHandShake" >/dev/null 2>&1 || echo "警告: 服务尚未应答，见 $run/fcgi.log"
echo "PayWeb: http://127.0.0.1:$web_port/EvroLin.asmx"
