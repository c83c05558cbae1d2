/*
 * Groups file-system helpers with reading of locally stored user and A/B-test state. The delete
 * helpers return false instead of throwing. Role and message files live under the common
 * application data folder plus AppName, created on demand by CreatUserRoleFilePath and
 * CreateFileDirectoryIfNeed. The user_info registry value is Base64 text that is decrypted with
 * DES, using a key and IV taken from the MD5 of Key, and then parsed as UserInfo JSON, while
 * first_launch_time is parsed as a date. GetAPPConfigMsg and GetKey read appSettings entries from
 * a config file at any given path.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Uninstall.Utils
{
    /// <summary>
    /// 文件的帮助类。
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// Only its MD5 hash is used, which ProcessDES splits into the DES key and IV.
        /// </summary>
        private const string Key = "<DES_KEY>";

        /// <summary>
        /// 应用程序名
        /// </summary>
        private static readonly string AppName = "ExampleArchiver";

        #region 文件删除方法

        /// <summary>
        /// 尝试删除指定的文件夹。
        /// </summary>
        /// <param name="path">文件夹路径。</param>
        /// <param name="deleteOneByOne">是否按文件逐个删除。适用于资源管理器打开文件夹情况下的删除。</param>
        /// <returns>返回删除是否成功。</returns>
        public static bool TryDeleteDirectory(string path, bool deleteOneByOne = false)
        {
            try
            {
                // One-by-one mode keeps going past locked files, while the recursive
                // Directory.Delete throws on a failure, which is caught and returned as false.
                if (deleteOneByOne)
                {
                    DeleteDirectoryFiles(path);
                }
                else
                {
                    Directory.Delete(path, true);
                }
                //逐个删除时单个文件的失败不会抛出，以文件夹是否还在为准
                return !Directory.Exists(path);
            }
            catch { return false; }
        }

        //逐个删除文件夹内的文件
        private static void DeleteDirectoryFiles(string path)
        {
            // Depth-first: the files of this folder, then each subfolder, then the folder itself,
            // so a folder is removed only once its children are gone; anything that cannot be
            // removed stays and is not reported.
            var files = Directory.GetFiles(path);
            foreach (var file in files)
            {
                TryDeleteFile(file);
            }
            var directories = Directory.GetDirectories(path);
            foreach (var directory in directories)
            {
                DeleteDirectoryFiles(directory);
            }
            TryDeleteDirectoryIfEmpty(path);
        }

        /// <summary>
        /// 尝试删除指定的空文件夹。文件无法强制删除，并且如果文件夹非空的话，必须先删除文件夹下的子文件夹。
        /// </summary>
        /// <param name="path">文件夹路径。</param>
        /// <returns>返回删除是否成功。</returns>
        public static bool TryDeleteDirectoryIfEmpty(string path)
        {
            try
            {
                // The non-recursive Directory.Delete throws when the folder still has entries, so
                // a non-empty folder gives false.
                Directory.Delete(path);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// 指定路径文所在文件夹的名字是否匹配预期的值。
        /// </summary>
        /// <param name="path">文件或者文件夹路径。</param>
        /// <param name="expectedDirectory">指定的文件夹的名字。</param>
        /// <param name="parentPath">返回指定路径文的所在文件夹路径。</param>
        /// <returns>返回是否所在文件夹名字是否匹配预期的值。</returns>
        public static bool ParentDirectoryIsEquals(string path, string expectedDirectory, out string parentPath)
        {
            parentPath = null;
            try
            {
                // Trailing separators are removed first, otherwise C:\Prog\Tool\ would report Tool
                // as its parent; e.g. C:\Prog\Tool with expected prog matches ignoring case and
                // sets parentPath to C:\Prog.
                path = path.TrimEnd('\\').TrimEnd('/');
                // A root path has no parent, so dirInfo is null and the resulting exception gives
                // false.
                var dirInfo = Directory.GetParent(path);
                if (string.Equals(dirInfo.Name, expectedDirectory, StringComparison.OrdinalIgnoreCase))
                {
                    parentPath = dirInfo.FullName;
                    return true;
                }
                else
                { return false; }
            }
            catch { return false; }
        }

        /// <summary>
        ///  尝试删除指定的文件。
        /// </summary>
        /// <param name="path">文件绝对路径。</param>
        /// <returns>返回删除是否成功。</returns>
        public static bool TryDeleteFile(string path)
        {
            try
            {
                File.Delete(path);
                return true;
            }
            catch { return false; }
        }
        #endregion

        /// <summary>
        /// AB方案领对方案 a是原始  b是实验
        /// </summary>
        public static bool IsRoleDejude()
        {
            try
            {
                // ab文件原始默认为a
                string tempRole = "a";
                // 创建文件路径
                string AB_SavePath = CreatUserRoleFilePath("uninstallerRole.txt", "ABTestRoleFile");
                // abFile文件
                bool hasABFile = File.Exists(AB_SavePath);
                if (hasABFile)
                {
                    tempRole = File.ReadAllText(AB_SavePath);
                }
                // Only content exactly equal to b selects plan B; a trailing newline, an uppercase
                // B, or a missing or unreadable file all give false.
                if (!string.IsNullOrEmpty(tempRole) && "b".Equals(tempRole))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// 收集卸载提醒A/B
        /// </summary>
        /// <returns></returns>
        public static string UninstallMsgCollect()
        {
            try
            {
                // ab文件原始默认为a
                string tempRole = "a";
                // 创建文件路径
                string AB_SavePath = CreatUserRoleFilePath("uninstallMsg.txt", "ABTestRoleFile");
                // abFile文件
                bool hasABFile = File.Exists(AB_SavePath);
                if (hasABFile)
                {
                    tempRole = File.ReadAllText(AB_SavePath);
                }
                // The file content is returned unchanged, so an empty file gives an empty string;
                // only a missing file or an error gives a.
                return tempRole;
            }
            catch (Exception ex)
            {
                return "a";
            }
        }

        /// <summary>
        /// 创建用户ab角色测试
        /// </summary>
        /// <returns></returns>
        public static string CreatUserRoleFilePath(string fileName, string directoryName)
        {
            // 创建文件夹
            string filePath = CreateFileDirectoryIfNeed(directoryName);
            // The folder is created even when fileName is empty; the empty result then makes
            // File.Exists false in the callers, which fall back to a.
            if (string.IsNullOrEmpty(fileName))
            {
                return "";
            }
            //创建完整文件路径
            string newPath = Path.Combine(filePath, fileName);
            return newPath;
        }

        /// <summary>
        /// 创建文件的路径
        /// </summary>
        /// <param name="directoryName"></param>
        /// <returns></returns>
        public static string CreateFileDirectoryIfNeed(string directoryName)
        {
            //创建根文件夹
            string filePath = GetRootFolder();
            // With an empty directoryName, the root folder itself is created and returned.
            if (!string.IsNullOrEmpty(directoryName))
            {//创建自己的文件夹
                filePath = Path.Combine(filePath, directoryName);
            }
            if (!Directory.Exists(filePath))
            {//创建文件夹
                Directory.CreateDirectory(filePath);
            }
            return filePath;
        }

        /// <summary>
        ///  获取根目录
        /// </summary>
        /// <returns></returns>
        public static string GetRootFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + AppName;
        }

        /// <summary>
        /// 获取用户是否免费
        /// </summary>
        /// <returns></returns>
        public static bool GetUserMessageIsVip(string AppRegPath)
        {
            // Registry.GetValue expects a full key name that starts with a hive and returns null
            // when the key is missing; a non-string value makes the cast throw, and a failed
            // decryption or parse also ends in false.
            try
            {
                // 本地存储用户数据
                string userInfo_cache = (string)Registry.GetValue(AppRegPath, "user_info", null);
                // 持久化用户数据清空
                if (!string.IsNullOrEmpty(userInfo_cache))
                {
                    // 解密
                    string userInfo_decrypt = DecryptDES(userInfo_cache);
                    // json解析
                    UserInfo userInfo_json = JsonConvert.DeserializeObject<UserInfo>(userInfo_decrypt);
                    if (userInfo_json!=null)
                    {
                        return userInfo_json.IsVIP;
                    }
                }
                return false;
            }
            catch(Exception){
                return false;
            }
        }

        /// <summary>
        /// 获取用户登录状态
        /// </summary>
        /// <returns></returns>
        public static  bool GetUserLoginState(string AppRegPath)
        {
            // Login is judged only by the cached user_info decrypting and parsing into an object;
            // none of its fields are checked.
            try
            {
                // 本地存储用户数据
                string userInfo_cache = (string)Registry.GetValue(AppRegPath, "user_info", "");

                // 持久化用户数据清空
                if (!string.IsNullOrEmpty(userInfo_cache))
                {
                    // 解密
                    string userInfo_decrypt = DecryptDES(userInfo_cache);

                    // json解析
                    UserInfo userInfo_json = JsonConvert.DeserializeObject<UserInfo>(userInfo_decrypt);
                    if (userInfo_json != null)
                    {
                        // 已登录
                        return true;
                    }
                }
                // 未登录
                return false;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 获取用户初次使用到现在的天数
        /// </summary>
        /// <returns></returns>
        public static  int GetUserActiveDay(string AppRegPath)
        {
            try
            {
                string firstLaunch_cache = (string)Registry.GetValue(AppRegPath, "first_launch_time", "");
                // TryParse uses the current culture, so the stored text must match that format.
                bool rootJude = DateTime.TryParse(firstLaunch_cache, out DateTime dateTime);

                if (rootJude)
                {
                    // Days truncates partial days, e.g. a first launch 3 days and 20 hours ago
                    // gives 3; a date in the future gives zero or negative days.
                    TimeSpan ts = DateTime.Now - dateTime;
                    return ts.Days;
                }
                // -1 marks a missing or unparsable value.
                return -1;
            }
            catch (Exception exc)
            {
                return -1;
            }
        }

        #region des解密
        /// <summary>
        /// des解密
        /// </summary>
        /// <param name="decryptString">解密串</param>
        /// <returns></returns>
        public static string DecryptDES(string decryptString)
        {
            //需要将@替换为/符号后再进行解密
            decryptString = decryptString.Replace('@', '/');
            // After @ is turned back into /, e.g. ab@c into ab/c, the text must be valid Base64 or
            // FromBase64String throws; exceptions are not caught here, and the callers in this
            // file catch them.
            byte[] inputByteArray =
            Convert.FromBase64String(decryptString);
            byte[] decryptByteArray = ProcessDES(inputByteArray, false);
            return Encoding.UTF8.GetString(decryptByteArray);
        }

        /// <summary>
        /// 加密/解密
        /// </summary>
        /// <param name="data">要加密/解密的数据</param>
        /// <param name="isEncrypt">是否加密，是就加密，否则解密</param>
        /// <returns></returns>
        private static byte[] ProcessDES(byte[] data, bool isEncrypt)
        {
            using (DESCryptoServiceProvider dec = new DESCryptoServiceProvider())
            {
                // MD5 yields 16 bytes: the first 8 become the DES key and the last 8 the IV, so
                // both depend only on Key.
                var buff = Md5(Key);
                var key = new ArraySegment<byte>(buff, 0, 8).ToArray();
                var iv = new ArraySegment<byte>(buff, 8, 8).ToArray();

                // DESCryptoServiceProvider defaults to CBC mode with PKCS7 padding, which must
                // match how the stored text was encrypted.
                var transform = isEncrypt ? dec.CreateEncryptor(key, iv) :
                    dec.CreateDecryptor(key, iv);
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                    {
                        cs.Write(data, 0, data.Length);
                        // FlushFinalBlock writes the last padded block, or throws on bad padding
                        // when decrypting, and it must come before the memory stream is read or
                        // that block would be lost.
                        cs.FlushFinalBlock();
                        return ms.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// 获取字符的MD5
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] Md5(string str)
        {
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(Encoding.UTF8.GetBytes(str));
            }
        }
        #endregion

        #region config.mui

        /// <summary>
        /// 尝试读取资源文件
        /// </summary>
        /// <param name="configPath"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetAPPConfigMsg(string configPath, string key)
        {
            try
            {
                if (File.Exists(configPath))
                {
                    // For dllName, underscores become dots, e.g. Foo_Core_dll turns into
                    // Foo.Core.dll.
                    if (key.Equals("dllName"))
                    {
                        string dllName = GetKey(configPath, key);
                        string value = dllName.Replace("_", ".");
                        return value;
                    }
                    return GetKey(configPath, key);
                }
                // A missing config file or any read error gives an empty string, the same as a
                // missing key.
                return "";
            }
            catch (Exception exc)
            {
                return "";
            }
        }

        /// <summary>
        /// 反射config文件
        /// </summary>
        /// <returns></returns>
        public static string GetKey(string configPath, string key) 
        {
            // OpenMappedExeConfiguration loads the given file as if it were an executable's config
            // file, and lookups go through its appSettings section.
            System.Configuration.Configuration configuration = 
                System.Configuration.ConfigurationManager.OpenMappedExeConfiguration
                (new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = configPath },
                        System.Configuration.ConfigurationUserLevel.None);
            // A missing key gives an empty string instead of null.
            if (configuration.AppSettings.Settings[key] != null)
            return configuration.AppSettings.Settings[key].Value;
            else return string.Empty;
        }

        #endregion
    }
}
