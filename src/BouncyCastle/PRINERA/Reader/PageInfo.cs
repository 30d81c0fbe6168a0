/*
 * Carries what OFDReader.GetPageInfo returns for one page: its 1-based page number as passed in,
 * the page's ID from the document's page list, the loaded page object, its page box and its
 * absolute location.
 */
using System;

namespace BouncyCastle.PRINERA.Reader
{
    public class PageInfo
    {
        /// <summary>
        /// 页面尺寸大小
        /// </summary>
        public Core.BasicType.ST_Box Size { get; set; }
        /// <summary>
        /// 页面信息
        /// </summary>
        public Core.BasicStructure.Document.Pages.Page Obj { get; set; }
        /// <summary>
        /// 页面对象id号
        /// </summary>
        public Core.BasicType.ST_ID ID { get; set; }
        /// <summary>
        /// 页码
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// 页面绝对路径
        /// </summary>
        public Core.BasicType.ST_Loc PageAbsLoc { get; set; }
    }
}
