/*
 * Holds one DynamoDB client that is created on first use and lives until Dispose, so it suits a
 * using block.
 */
using System;
using Amazon.DynamoDBv2;

namespace BLL.Base
{
    /// <summary>
    /// DynamoDB 连接：客户端在首次使用时创建，随 using 释放
    /// </summary>
    public sealed class DynamoHelper : IDisposable
    {
        private AmazonDynamoDBClient client;

        public AmazonDynamoDBClient Client
        {
            // A read after Dispose builds a fresh client, because Dispose sets the field back to
            // null.
            get { return client ?? (client = new AmazonDynamoDBClient()); }
        }

        public void Dispose()
        {
            client?.Dispose();
            client = null;
        }
    }
}
