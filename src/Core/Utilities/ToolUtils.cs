/*
 * Small rules shared by the screens: item id ranges, the platform code sent with analytics, the
 * shop's price lists, weighted picks from the luck tables and number captions.
 *
 * A price list ("price" in the shop table) holds one "costId:amount" entry per purchase: the n-th
 * purchase (counting from 0) costs entry n, and every purchase past the end costs the last entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core.Utilities
{
    public enum PlatformType
    {
        Other = 0,
        Android = 1,
        IOS = 2,
    }

    public static class ToolUtils
    {
        /// <summary>
        /// Equipment ids (1-9999) are their own type; card reward ids (20001-29999) map to the
        /// monster type id - 20000; other ids stay as they are.
        /// </summary>
        public static int GetTypeId(int id)
        {
            if (id >= 20001 && id <= 29999)
            {
                return id - 20000;
            }
            return id;
        }

        public static PlatformType GetPlatformType()
        {
            if (Application.platform == RuntimePlatform.Android) return PlatformType.Android;
            if (Application.platform == RuntimePlatform.IPhonePlayer) return PlatformType.IOS;
            return PlatformType.Other;
        }

        static string[] PriceEntry(string[] price, int count)
        {
            int index = Mathf.Clamp(count, 0, price.Length - 1);
            return price[index].Split(':');
        }

        public static int GetCostTypeId(string[] price, int count)
        {
            return int.Parse(PriceEntry(price, count)[0]);
        }

        public static int GetCostNum(string[] price, int count)
        {
            return int.Parse(PriceEntry(price, count)[1]);
        }

        public static int GetMaxCostNum(string[] price)
        {
            int max = 0;
            for (int i = 0; i < price.Length; i++)
            {
                max = Math.Max(max, GetCostNum(price, i));
            }
            return max;
        }

        /// <summary>
        /// Picks count entries (each a {id,num,weight} row), each with a chance of its weight over
        /// the total; an entry may come up more than once.
        /// </summary>
        public static List<object> GetItemsByWeight(this List<object> items, int count)
        {
            var picked = new List<object>();
            float total = 0;
            foreach (Dictionary<string, object> item in items)
            {
                total += float.Parse(item["weight"].ToString());
            }
            for (int n = 0; n < count; n++)
            {
                float roll = UnityEngine.Random.Range(0f, total);
                object choice = items[items.Count - 1];
                foreach (Dictionary<string, object> item in items)
                {
                    roll -= float.Parse(item["weight"].ToString());
                    if (roll < 0)
                    {
                        choice = item;
                        break;
                    }
                }
                picked.Add(choice);
            }
            return picked;
        }

        /// <summary>
        /// Takes count values of the array at random; with canRepeat false no position is taken
        /// twice (and at most the array's length come back).
        /// </summary>
        public static int[] GetRandom(this int[] values, int count, bool canRepeat)
        {
            var pool = new List<int>(values);
            var result = new List<int>();
            while (result.Count < count && pool.Count > 0)
            {
                int index = UnityEngine.Random.Range(0, pool.Count);
                result.Add(pool[index]);
                if (!canRepeat)
                {
                    pool.RemoveAt(index);
                }
            }
            return result.ToArray();
        }

        static readonly string[] s_ChNums = { "零", "一", "二", "三", "四", "五", "六", "七", "八", "九", "十" };

        /// <summary>A number from 0 to 10 as its Chinese numeral; others as digits.</summary>
        public static string NumToChNum(int num)
        {
            return num >= 0 && num < s_ChNums.Length ? s_ChNums[num] : num.ToString();
        }

        public static string FormatNum(int num)
        {
            return num.ToString();
        }
    }
}
