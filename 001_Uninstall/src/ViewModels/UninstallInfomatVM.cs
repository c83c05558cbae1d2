/*
 * Backs the uninstall-reason dialog: a fixed list of eight selectable reasons and an email text.
 * Its two commands set Result and then invoke CloseAction. The HandyControl dialog host uses these
 * to end the dialog. UninstallPageVm awaits that Result and uninstalls only when it is true.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using HandyControl.Tools.Extension;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;


namespace Uninstall.ViewModels
{
    public class UninstallInfomatVM : ObservableObject, IDialogResultable<bool>
    {
        /// <summary>
        /// True from the send command and false from the other; read through the dialog's
        /// GetResultAsync&lt;bool&gt;.
        /// </summary>
        public bool Result { get; set; }
        private ICollectionView toastViewData;
        private string mails;
        private InfomatModel seleItem;
        private List<InfomatModel> selectItemList;

        /// <summary>
        /// Must be assigned by the dialog host before either command runs, since both invoke it
        /// without a null check.
        /// </summary>
        public Action CloseAction { get; set; }
        public ICommand SendReportInstallCMD { get; set; }
        public ICommand SendReportCMD { get; set; }



        /// <summary>
        /// Built lazily from itemData on first read and cached afterwards.
        /// </summary>
        public ICollectionView ToastViewData
        {
            get
            {
                if (toastViewData == null)
                    toastViewData = CollectionViewSource.GetDefaultView(itemData);
                return toastViewData;
            }
        }

        public string Mails
        {
            get { return mails; }
            set { mails = value; }
        }

        public InfomatModel SeleItem
        {
            get { return seleItem; }
            set
            {
                SetProperty(ref seleItem, value);
            }
        }

        public List<InfomatModel> SelectItemList
        {
            get { return selectItemList; }
            set { selectItemList = value; }
        }
        /// <summary>
        /// Filled once by the constructor; views bind to it through ToastViewData.
        /// </summary>
        public ObservableCollection<InfomatModel> itemData { get; set; } = new ObservableCollection<InfomatModel>();
        public UninstallInfomatVM()
        {
            GetListBoxSource();
            SendReportCMD = new CommunityToolkit.Mvvm.Input.RelayCommand(SendReportCMDAction);
            SendReportInstallCMD = new CommunityToolkit.Mvvm.Input.RelayCommand(SendReportInstallCMDAction);

        }
        /// <summary>
        /// Closes with Result false, so the awaiting page does not uninstall.
        /// </summary>
        private void SendReportCMDAction()
        {
            Result = false;
            CloseAction.Invoke();
        }
        /// <summary>
        /// Joins the Name of each selected item with '#', in list order. With IDs 1 and 3 selected
        /// this gives "不想开通会员#会员太贵"; with nothing selected it gives an empty string.
        /// </summary>
        private string GetSelectMsg()
        {
            string msg = "";
            foreach (var item in itemData)
            {
                if (item.IsSelect)
                {
                    if (!string.IsNullOrEmpty(msg))
                    {
                        msg = msg + "#" + item.Name;
                    }
                    else
                    {
                        msg = item.Name;
                    }
                }
            }
            return msg;
        }
        /// <summary>
        /// Builds the selected reasons, then Mails appended after a '#' when present, then closes
        /// with Result true.
        /// </summary>
        private void SendReportInstallCMDAction()
        {
            var msg = GetSelectMsg();
            if (!string.IsNullOrEmpty(Mails))
                msg += "#" + Mails;
            Result = true;
            CloseAction.Invoke();
        }
        /// <summary>
        /// Appends rather than replaces, so a second call would list every reason twice. IDs 0–7
        /// follow insertion order.
        /// </summary>
        public void GetListBoxSource()
        {
            itemData.Add(new InfomatModel() { Name = "使用的少，不需要继续使用", ID = 0, });
            itemData.Add(new InfomatModel() { Name = "不想开通会员", ID = 1, });
            itemData.Add(new InfomatModel() { Name = "使用时，崩溃卡顿", ID = 2, });
            itemData.Add(new InfomatModel() { Name = "会员太贵", ID = 3, });
            itemData.Add(new InfomatModel() { Name = "无法注册登录", ID = 4, });
            itemData.Add(new InfomatModel() { Name = "功能少，找不到想要的功能", ID = 5, });
            itemData.Add(new InfomatModel() { Name = "其他", ID = 6, });
            itemData.Add(new InfomatModel() { Name = "解压/压缩功能不好用", ID = 7, });
        }



    }

    public class InfomatModel
    {
        public string Name { get; set; }
        public int ID { get; set; }
        /// <summary>
        /// Changed by the list binding; it raises no change notification of its own.
        /// </summary>
        public bool IsSelect { get; set; }
    }

}
