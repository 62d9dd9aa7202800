/*
 * Draws lottery-style award numbers for a sale and records them in the ERP database. PokemonGo
 * reads a JSON Request and checks that enough distinct combinations exist. It then opens one ODBC
 * transaction, calls ProduceAwardNum once per ticket, commits, and answers with JSON. Each ticket
 * is a sorted set of distinct random numbers. A set already stored under the same id is redrawn
 * before the new row goes into sell_waste_lottery. The connection string is read once into the
 * static setting, and every draw uses one shared cryptographic generator.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using NORVADEX.Pay.EvroLin.XMEasyPay;
using NORVADEX.Pay.EvroLin.XMEasyPay.Model;
using static NORVADEX.Pay.EvroLin.UWAwardNum.Entities;

namespace NORVADEX.Pay.EvroLin.UWAwardNum
{
    public class Main
    {
        private static readonly RandomNumberGenerator rng = RandomNumberGenerator.Create();

        /// <summary>
        /// Static, so it is shared by all Main instances. Only ErpConnctionStr is filled; the
        /// bounds and counts come with each request instead.
        /// </summary>
        public static Setting setting { get; set; }
        public Main()
        {
            // The ?? means the app config is read only when the first instance is built.
            setting = setting ?? InitSetting();
        }

        private Setting InitSetting()
        {
            return new Setting()
            {
                ErpConnctionStr = ConfigurationManager.AppSettings["ErpConnctionStr"]
            };
        }

        public string PokemonGo(string data)
        {

            Request request = JsonConvert.DeserializeObject<Request>(data);
            // Checked before any connection opens. When count is zero or less, the && skips
            // CountCombinations and its checks, and the result is r=false.
            if (request.count > 0 && request.count > CountCombinations(request))
            {
                throw new ArgumentOutOfRangeException("count");
            }
            List<string> awardNums = new List<string>();
            using (OdbcConnection con = new OdbcConnection(setting.ErpConnctionStr))
            {
                con.Open();
                // All tickets of one call share this transaction, so an exception in any draw
                // leaves none of this call's rows committed.
                using (OdbcTransaction tran = con.BeginTransaction())
                {
                    for (int i = 0; i < request.count; i++)
                    {
                        // line_no is the ticket's 1-based position within this call.
                        awardNums.Add(ProduceAwardNum(tran, request, i + 1));
                    }
                    tran.Commit();
                }
            }

            if (awardNums.Count == 0)
            {
                // Here n is an empty JSON array; otherwise it is one string of tickets joined by
                // "|", e.g. "03,07,12|01,05,09".
                return JsonConvert.SerializeObject(new { r = false, c = 0, n = new List<string>() });
            }

            return JsonConvert.SerializeObject(new { r = true, c = awardNums.Count, n = string.Join("|", awardNums) });
        }



        /// <summary>
        /// 生产中奖号
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="request"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public string ProduceAwardNum(OdbcTransaction tran, Request request, int num)
        {
            try
            {
                // The argument checks throw before any number is drawn. The count of stored
                // tickets for this id must stay below the number of combinations.
                double combinations = CountCombinations(request);
                string storedSql = @"select count(1) from sell_waste_lottery  where id = :id";
                // Rows for this id are counted through the same transaction. Once they fill every
                // combination, each draw would be a duplicate and the retry loop below would never
                // end.
                if (Convert.ToInt32(OdbcHelper.ExecuteScalar(tran, CommandType.Text, storedSql, new OdbcParameter[] { new OdbcParameter("id", request.id) })) >= combinations)
                {
                    throw new ArgumentOutOfRangeException("count");
                }
                while (true)
                {
                    HashSet<int> nums = new HashSet<int>();
                    // The set drops repeats, so drawing continues until awardNumCount distinct
                    // numbers exist. CountCombinations ensures awardNumCount does not exceed the
                    // range, so this can finish.
                    while (nums.Count < request.awardNumCount)
                    {
                        nums.Add(NextNum(request.minNum, request.maxNum));
                    }
                    // Sorting and two-digit padding give one string per set, e.g. {12,3,7} becomes
                    // "03,07,12". The duplicate check compares this string.
                    string lotterynum = string.Join(",", nums.OrderBy(p => p).Select(p => p.ToString("00")));

                    string existsSql = @"select count(1) from sell_waste_lottery  where id = :id and lotteryid = :lotteryid";
                    List<OdbcParameter> existslp = new List<OdbcParameter>();
                    existslp.Add(new OdbcParameter("id", request.id));
                    existslp.Add(new OdbcParameter("lotteryid", lotterynum));
                    // The whole set is redrawn when this id already holds the same numbers.
                    if (Convert.ToInt32(OdbcHelper.ExecuteScalar(tran, CommandType.Text, existsSql, existslp.ToArray())) != 0)
                    {
                        Thread.Sleep(1);
                        continue;  //如果已经存在则重新生成奖号
                    }

                    string insertSql = @"insert into  sell_waste_lottery (cardid,card_type,line_no,sum_sell,organ,selldate,selltime,posid,receipt,receid,lotteryid,id)values
                                            (:cardid,:card_type,:line_no,:sum_sell,:organ,:selldate,:selltime,:posid,:receipt,:receid,:lotteryid,:id)";
                    List<OdbcParameter> lp = new List<OdbcParameter>();
                    lp.Add(new OdbcParameter("cardid", request.cardFace));
                    lp.Add(new OdbcParameter("card_type", request.vipType));
                    lp.Add(new OdbcParameter("line_no", num));
                    lp.Add(new OdbcParameter("sum_sell", request.sumSell));
                    lp.Add(new OdbcParameter("organ", request.organ));
                    // The sale time is stored as separate date and time strings.
                    lp.Add(new OdbcParameter("selldate", request.time.ToString("yyyy-MM-dd")));
                    lp.Add(new OdbcParameter("selltime", request.time.ToString("HH:mm:ss")));
                    lp.Add(new OdbcParameter("posid", request.posid));
                    lp.Add(new OdbcParameter("receipt", request.receipt));
                    lp.Add(new OdbcParameter("receid", request.receid));
                    lp.Add(new OdbcParameter("lotteryid", lotterynum));
                    lp.Add(new OdbcParameter("id", request.id));
                    OdbcHelper.ExecuteNonQuery(tran, CommandType.Text, insertSql, lp.ToArray());
                    return lotterynum;
                }
            }
            catch (Exception ex)
            {
                // Rolls back every row of this call before rethrowing, so the caller's using
                // blocks only dispose.
                if (tran != null) tran.Rollback();
                throw ex;
            }
        }

        /// <summary>
        /// 计算可生成的不同奖号组合数（上限为 int.MaxValue）
        /// </summary>
        private static double CountCombinations(Request request)
        {
            if (request.awardNumCount < 1)
            {
                throw new ArgumentOutOfRangeException("awardNumCount");
            }
            // Matches NextNum's half-open range, in which maxNum is never drawn. When maxNum is at
            // or below minNum, NextNum always returns minNum, so this counts as one value.
            long range = request.maxNum > request.minNum ? (long)request.maxNum - request.minNum : 1;
            if (request.awardNumCount > range)
            {
                throw new ArgumentOutOfRangeException("awardNumCount");
            }
            double combinations = 1;
            // Builds C(range, awardNumCount) one factor at a time, e.g. range 5 and count 2 gives
            // 5, then 5*4/2 = 10. The loop stops once the value reaches int.MaxValue, so large
            // results are only known to be at least that.
            for (int i = 0; i < request.awardNumCount && combinations < int.MaxValue; i++)
            {
                combinations = combinations * (range - i) / (i + 1);
            }
            return combinations;
        }

        /// <summary>
        /// 生成 [minValue, maxValue) 范围内的随机数
        /// </summary>
        private static int NextNum(int minValue, int maxValue)
        {
            if (maxValue <= minValue) return minValue;
            // Uses long so that a difference such as int.MaxValue minus a negative min does not
            // overflow.
            long range = (long)maxValue - minValue;
            byte[] buffer = new byte[8];
            rng.GetBytes(buffer);
            ulong value = BitConverter.ToUInt64(buffer, 0);
            // Eight random bytes form an unsigned 64-bit value, reduced modulo the range and
            // offset by min. For min 1 and max 36: range 35, remainder 0..34, result 1..35.
            return (int)(minValue + (long)(value % (ulong)range));
        }
    }
}
