/*
 * Data holders for a paged list of QR codes. VebQR keeps the last veb value, the key of the next
 * path to fetch and a list of QRCodeList entries, each an image path with a description. Backing
 * fields start as empty strings or an empty list, except lastDownUrl_, which starts null.
 */
using System.Collections.Generic;

namespace EvnoTia.Model
{
    public class VebQR
    {
        //最后一个veb号
        private string lastVeb_ = "";
        //下次搜索的路径key
        private string lastDownUrl_;
        public string lastVeb
        {
            get { return lastVeb_; }
            set { lastVeb_ = value; }
        }
        public string lastDownUrl
        {
            get { return lastDownUrl_; }
            set { lastDownUrl_ = value; }
        }
        /// <summary>
        /// The setter replaces the whole list, so a null assigned here is returned as is.
        /// </summary>
        private List<QRCodeList> _qrcodeList = new List<QRCodeList>() { };
        public List<QRCodeList> qrcodeList
        {
            get { return _qrcodeList; }
            set { _qrcodeList = value; }
        }

    }

    public class QRCodeList
    {

        private string _imageUrl = "";
        //二维码显示图片的路径
        public string imageUrl
        {
            get { return _imageUrl; }
            set { _imageUrl = value; }
        }

        private string _desc = "";
        public string desc
        {
            get { return _desc; }
            set { _desc = value; }
        }

    }
}
