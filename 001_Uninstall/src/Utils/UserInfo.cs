/*
 * Holds the user record that FileHelper decrypts from the user_info registry value and binds with
 * Json.NET; within FileHelper only IsVIP is read, and UpdateDate falls back to the construction
 * time when the JSON lacks it.
 */
using System;

namespace Uninstall.Utils
{
    public class UserInfo
    {
        //人脸登录的用户名
        public string UserName { get; set; }

        //绿色免费会员
        public bool IsVIP { get; set; }

        //绿色会员截至日期，null表示无限时间
        public string ExpiredDate { get; set; }

        //显示昵称
        public string ShowName { get; set; }

        //用户的unionId
        public string UnionId { get; set; }

        //vipidtype
        public int? VipType { get; set; }

        //记录第三方账号ID
        public string LenovoId { get; set; }

        //记录第三方账号信息
        public string LenovoAccount { get; set; }

        // 更新日期
        public DateTime UpdateDate { get; set; } = DateTime.Now;
    }
}
