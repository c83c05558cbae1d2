/*
 * Downloads a price configuration file over HTTP, saves it to a local path and turns the section
 * for one channel into an ABPriceTestModel. DynamicPriceCludle stores the URL, save path and
 * channel name in static fields. DynamicPriceDown then streams the response to disk, and
 * dynamicPriceLoadOver reads that file back and hands its text to analyticalPriceData.
 * GetLocationPriceDaTa parses the saved file again without downloading, using the same static path
 * and channel name, so it finds data only after DynamicPriceCludle has set them. A model is
 * returned only when its uninstall entry is switched on; otherwise the result is null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Net;
using Uninstall.Configs;
using Uninstall.Utils;

namespace Uninstall.Utils
{
    /// <summary>
    /// AB价格测试
    /// </summary>
    public class ABPriceTest
    {
        // 测试下载连接配置文件地址 固定的
        public static string price_url;

        // 测试下载本地
        public static string dynamicLocationPath;

        // 渠道名字
        public static string ChannelName;

        /// <summary>
        /// 动态下载价格配置文件
        /// </summary>
        /// <returns></returns>
        public static ABPriceTestModel DynamicPriceCludle(string url, string savePath, string channelName)
        {
            // The static fields are set before the download because DynamicPriceDown,
            // dynamicPriceLoadOver and analyticalPriceData read them instead of taking parameters.
            try
            {
                // 渠道名
                ChannelName = channelName;
                // 价格配置下载地址
                price_url = url;
                // 本地存储下载后的配置文件路径
                dynamicLocationPath = savePath;
                // 下载为本地数据
                return DynamicPriceDown(savePath);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 动态下载资源
        /// </summary>
        /// <returns></returns>
        public static ABPriceTestModel DynamicPriceDown(string savePath)
        {
            // price_url comes from the static field, so DynamicPriceCludle must run first; the
            // file is written to savePath but read back from dynamicLocationPath, and the two are
            // the same only when called through DynamicPriceCludle.
            try
            {
                // 设置参数
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(price_url);
                //发送请求并获取相应回应数据
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                long totalBytes = response.ContentLength;
                Stream sr = response.GetResponseStream();
                //向本地文件写入数据
                Stream writeStream = new FileStream(savePath, FileMode.Create);
                //读入缓冲区的字节数
                long stopBytes = 0;
                //创建缓冲区大小，防止大文件内存溢出。
                byte[] by = new byte[1024 * 5];
                // Copies the body in chunks of up to 5120 bytes; a Read that returns 0 marks the
                // end of the response and ends the loop.
                int osize = sr.Read(by, 0, by.Length);
                while (osize > 0)
                {
                    // 叠加下载字节数
                    stopBytes = osize + stopBytes;
                    //写入到本地
                    writeStream.Write(by, 0, osize);
                    //执行下载
                    osize = sr.Read(by, 0, by.Length);
                }
                //关闭流
                writeStream.Close();
                sr.Close();
                return dynamicPriceLoadOver();
            }
            catch (System.Exception ex)
            {
                // Network errors, HTTP error statuses and file errors are printed to the console
                // and reported as null, and the saved file may then be partial or missing.
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 动态下载价格数据回调
        /// </summary>
        public static ABPriceTestModel dynamicPriceLoadOver()
        {
            // A missing file leaves the text empty, which Json.NET deserializes to null, so the
            // method returns null without throwing.
            string textContent = "";
            // 文件是否存在
            bool loactionIsSuccss = File.Exists(dynamicLocationPath);
            if (loactionIsSuccss)
            {
                textContent = File.ReadAllText(dynamicLocationPath);
            }
            // Parse exceptions are not caught here; when the call comes through DynamicPriceDown
            // they end in its catch and become null.
            ABPriceTestModel model = analyticalPriceData(textContent);
            if (model!=null)
            {
                return model;
            }
            return null;
        }

        /// <summary>
        /// 解析文本数据
        /// </summary>
        public static ABPriceTestModel analyticalPriceData(string textContent)
        {
            // 转换为对象
            Dictionary<object, object> keyValues = JsonConvert.DeserializeObject<Dictionary<object, object>>(textContent);
            // Expected shape, e.g. {"abPrice":{"demo":{"uninstall":{"isOpen":"1"}}}} with
            // ChannelName demo: the abPrice value is serialized again and parsed as a JObject, its
            // demo entry is serialized again and bound to ABPriceTestModel, and that model is
            // returned.
            if (keyValues != null)
            {
                // 获取abprice key
                keyValues.TryGetValue("abPrice", out var item);

                // 序列化成字符串
                string jsonString = JsonConvert.SerializeObject(item);

                // JObject转下标方式获取价格模型
                JObject pJobject = JObject.Parse(jsonString);
                // 获取渠道模型
                var jArrayItem = pJobject[ChannelName];
                // 序列化数据
                string channelJsonString = JsonConvert.SerializeObject(jArrayItem);
                // 转对象
                ABPriceTestModel model = JsonConvert.DeserializeObject<ABPriceTestModel>(channelJsonString);
                // 是否存在数据
                if (model.uninstall!=null)
                {
                    //是否开启
                    bool isOpen = model.uninstall.isOpen.Equals("1") ? true : false;
                    // 开启
                    if (isOpen)
                    {
                        // Only the exact string "1" counts as on; "0", "true" or a missing
                        // uninstall entry all lead to null, even when the other plans are filled
                        // in.
                        return model;
                    }

                } 
            }
            return null;
        }

        /// <summary>
        /// 取本地ab价格数据
        /// </summary>
        public static ABPriceTestModel GetLocationPriceDaTa()
        {
            // Unlike dynamicPriceLoadOver, this wraps parsing in try, so malformed JSON or a
            // missing channel gives null instead of an exception.
            try
            {
                // 字符串
                string textContent = "";

                //1.判断路径存不存在
                // 文件是否存在
                bool loactionIsSuccss = File.Exists(dynamicLocationPath);
                if (loactionIsSuccss)
                {
                    textContent = File.ReadAllText(dynamicLocationPath);
                }

                if (textContent != null && !string.IsNullOrEmpty(textContent))
                {
                    // 解析文本数据
                    ABPriceTestModel model = analyticalPriceData(textContent);
                    return model;

                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Per-channel set of plans bound by Json.NET from the channel object; property names must
    /// match the JSON keys, and analyticalPriceData checks only uninstall.
    /// </summary>
    public class ABPriceTestModel  
    {
        /// <summary>
        /// 体验
        /// </summary>
        public ABPriceModel expert { get; set; }

        /// <summary>
        /// 永久
        /// </summary>
        public ABPriceModel permanent { get; set; }

        /// <summary>
        /// 按年
        /// </summary>
        public ABPriceModel year { get; set; }

        /// <summary>
        /// 按月
        /// </summary>
        public ABPriceModel moon { get; set; }

        /// <summary>
        /// 保留
        /// </summary>
        public ABPriceModel retain { get; set; }

        /// <summary>
        /// 退出
        /// </summary>
        public ABPriceModel quit { get; set; }

        /// <summary>
        /// 卸载
        /// </summary>
        public ABPriceModel uninstall { get; set; }
    }

    /// <summary>
    /// Values stay strings exactly as in the JSON; isOpen is compared with "1".
    /// </summary>
    public class ABPriceModel
    {
        // 是否开启
        public string isOpen { get; set; }

        // 折扣
        public string discount { get; set; }

        // 价格
        public string price { get; set; }

        // 是否有标签
        public string isflag { get; set; }

        // 原价
        public string orginPrice { get; set; }
    }
}
