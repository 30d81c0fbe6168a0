/*
 * Extracts a zipped OFD package into a fresh temporary directory and reads its structure through
 * OFDDir and the ResourceLocation RL, which resolves relative locations against a current
 * directory. Page and signature queries start from the DocBody of the package's root file, move RL
 * with CD and load XML objects through RL.Get. They wrap this work in Save and a Restore in
 * finally, so RL's position is the same after each call, even a failing one. Most failures surface
 * as BadOFDException wrapping the cause. Close deletes the extracted files.
 */
using BouncyCastle.PRINERA.Pkg.Container;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Xml.Serialization;

namespace BouncyCastle.PRINERA.Reader
{
    /// <summary>
    /// Thrown for missing or malformed package parts; the inner exception keeps the original cause.
    /// </summary>
    public class BadOFDException : Exception
    {
        public BadOFDException() : base()
        {

        }
        public BadOFDException(string msg) : base(msg)
        {

        }
        public BadOFDException(string msg, Exception innerException) : base(msg, innerException)
        {

        }
    }

    public class OFDReader
    {
        public DirectoryInfo WorkDir { get; set; }
        public OFDDir OfdDir { get; set; }
        public ResourceLocation RL { get; set; }

        public DirectoryInfo GetWorkDir()
        {
            return WorkDir;
        }
        /// <summary>
        /// 是否已关闭
        /// </summary>
        private Boolean Closed = false;
        
        /// <summary>
        /// A null path or a missing file throws ArgumentNullException before any directory is
        /// created. The working directory name ends in a 32-digit Guid, so readers opened at the
        /// same time do not share it.
        /// </summary>
        public OFDReader(string ofdFile)
        {
            if (ofdFile == null || !File.Exists(ofdFile))
            {
                throw new ArgumentNullException("文件位置（OFDFile）不正确");
            }

            string tempDir = System.IO.Path.GetTempPath();
            WorkDir = Directory.CreateDirectory(System.IO.Path.Combine(tempDir, "ofd-csharp-tmp-" + Guid.NewGuid().ToString("N")));

            try
            {
                UnZip(ofdFile);
            }
            catch
            {
                WorkDir.Delete(true);
                throw;
            }
            OfdDir = new OFDDir(WorkDir);
            RL = new ResourceLocation(OfdDir);
        }

        #region 获取签章信息
        /// <summary>
        /// 获取OFD签名文件列表
        /// </summary>
        /// <returns>SignaturesObject</returns>
        public Core.Signs.Signatures GetDefaultSignatures()
        {
            // A document whose DocBody lists no signatures gives null here and is reported as
            // BadOFDException, and so is any failure while reading the file.
            Core.BasicType.ST_Loc slr = GetDefaultDocSignaturesPath();
            if (slr == null)
            {
                throw new BadOFDException("OFD文档中不存在Signatures.xml");

            }
            try
            {
                return RL.Get<Core.Signs.Signatures>(slr);
            }
            catch (System.Exception e)
            {
                throw new BadOFDException("错误OFD结构和文件格式", e);
            }
        }

        /// <summary>
        /// 获取文档签名列表文件的绝对路径
        /// </summary>
        /// <returns></returns>
        public Core.BasicType.ST_Loc GetDefaultDocSignaturesPath()
        {
            try
            {           
                
                RL.Save();
                // Moves to the package root because the signatures location in DocBody is resolved
                // from there before it is turned into an absolute path.
                RL.CD("\\");
                Core.BasicStructure.OFDObj.DocBody body = OfdDir.Ofd.DocBody;
                //获取文档对应的签名
                Core.BasicType.ST_Loc relSignaturesLoc = body.GetSignatures();
                // Returns null rather than throwing when the document has no signatures entry; the
                // finally block still restores RL.
                if (relSignaturesLoc == null)
                    return null;
                //文档对应的所有可签名列表路径
                string signaturesPath = RL.ToAbsolutePath(relSignaturesLoc);
                return Core.BasicType.ST_Loc.GetInstance(signaturesPath);
                
            }
            catch (System.Exception e)
            {
                throw new BadOFDException("错误OFD结构和文件格式", e);
            }
            finally {
                RL.Restore();
            }
        }
        public ResourceLocation GetResourceLocation()
        {
            return RL;
        }
        #endregion
        #region 获取页面信息
        public Core.BasicType.ST_ID GetPageObjectId(int pageNum)
        {
            return GetPageInfo(pageNum).ID;
        }
        public Core.BasicStructure.Document.Pages.Page GetPage(int pageNum)
        {
            return GetPageInfo(pageNum).Obj;
        }
        /// <summary>
        /// Loads the Document file named by DocRoot and counts its page entries; any failure,
        /// including a missing DocRoot, becomes BadOFDException.
        /// </summary>
        public int GetNumberOfPages()
        {
            try
            {
                RL.Save();
                Core.BasicStructure.OFDObj.DocBody body = OfdDir.Ofd.DocBody;
                Core.BasicType.ST_Loc docpath = body.GetDocRoot();
                Core.BasicStructure.Document.Document doc = RL.Get<Core.BasicStructure.Document.Document>(docpath);
                RL.CD(docpath.Parent());
                List<Core.BasicStructure.Document.Pages.Page> pages = doc.Pages;
                return pages.Count;
            }
            catch (Exception e)
            {
                throw new BadOFDException("OFD解析失败，原因:" + e.Message, e);
            }
            finally
            {
                RL.Restore();
            }
        }
        /// <summary>
        /// 获取页面信息，页码1开始
        /// </summary>
        /// <param name="pageNum"></param>
        /// <returns></returns>
        public PageInfo GetPageInfo(int pageNum)
        {
            // Pages are numbered from 1. Zero or a negative number throws ArgumentException here,
            // outside the try, so that exception is not wrapped.
            if (!(pageNum > 0))
            {
                throw new ArgumentException("页码(pageNum)不能小于0");
            }
            try
            {
                // For example, pageNum 3 in a two-page document gives index 2, which fails the
                // check below. That ArgumentException is raised inside the try and so reaches the
                // caller wrapped in BadOFDException.
                int pageNumTmp = pageNum - 1;
                RL.Save();
                Core.BasicStructure.OFDObj.DocBody body = OfdDir.Ofd.DocBody;
                Core.BasicType.ST_Loc docpath = body.GetDocRoot();
                Core.BasicStructure.Document.Document doc = RL.Get<Core.BasicStructure.Document.Document>(docpath);
                // Page locations in the document are relative to the Document file's directory, so
                // RL moves there before the page file is loaded and its absolute location is
                // computed.
                RL.CD(docpath.Parent());
                List<Core.BasicStructure.Document.Pages.Page> pages = doc.Pages;
                if (!(pageNumTmp < pages.Count))
                {
                    throw new ArgumentException(pageNum + "超过最大页码:" + pages.Count);
                }
                //这里的路径都是相对路径
                var page = pages[pageNumTmp];
                var pageLoc = page.GetBaseLoc();
                Core.BasicStructure.Document.Pages.Page pageObj = RL.Get<Core.BasicStructure.Document.Pages.Page>(pageLoc);
                //获取绝对路径
                pageLoc = RL.GetAbsTo(pageLoc);
                Core.BasicType.ST_Box pageBox = GetPageSize(pageObj);
                return new PageInfo()
                {
                    Index = pageNum,
                    ID = pages[pageNumTmp].GetID(),
                    Obj = pageObj,
                    Size = (Core.BasicType.ST_Box)pageBox.Clone(),
                    PageAbsLoc = pageLoc,
                };
            }
            catch (Exception e)
            {
                throw new BadOFDException("OFD解析失败，原因:" + e.Message, e);
            }
            finally
            {
                RL.Restore();
            }
        }
        /// <summary>
        /// Uses the page's own Area when it has one, and otherwise the PageArea from the CommonData
        /// of the default document. Only a failure to obtain that default document is wrapped in
        /// BadOFDException.
        /// </summary>
        public Core.BasicType.ST_Box GetPageSize(Core.BasicStructure.Document.Pages.Page page)
        {
            Core.BasicStructure.Document.CommonData.CT_PageArea area = page.Area;
            if (area == null)
            {
                Core.BasicStructure.Document.Document defaultdoc;
                try
                {
                    var docDefaultres=OfdDir.ObtainDocDefault();
                    defaultdoc = docDefaultres.Document;
                }
                catch (Exception e)
                {
                    throw new BadOFDException("OFD解析失败，原因:" + e.Message, e);
                }
                Core.BasicStructure.Document.CommonData.CT_PageArea defaultarea = defaultdoc.CommonData.PageArea;
                area = defaultarea;

            }
            return area.GetPhysicalBox();
        }
        #endregion
        private void UnZip(String ofdFile)
        {
            // The trailing separator makes the prefix test below reject sibling directories whose
            // names merely begin with the working directory's name, as well as entry names such as
            // ../x.xml that resolve outside it.
            string rootDir = Path.GetFullPath(WorkDir.FullName).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (ZipInputStream zipInputStream = new ZipInputStream(File.OpenRead(ofdFile)))
            {
                ZipEntry theEntry;
                while ((theEntry = zipInputStream.GetNextEntry()) != null)
                {
                    String directory_name = Path.GetDirectoryName(theEntry.Name);
                    String file_name = Path.GetFileName(theEntry.Name);

                    // 跳过指向工作目录之外的条目
                    if (!Path.GetFullPath(Path.Combine(WorkDir.FullName, theEntry.Name)).StartsWith(rootDir, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // 创建目录
                    if (!String.IsNullOrEmpty(directory_name))
                    {
                        Directory.CreateDirectory(Path.Combine(WorkDir.FullName, directory_name));
                    }

                    // Directory entries have an empty file name and only create their directory
                    // above. File entries are copied in 2048-byte chunks until Read returns 0 at
                    // the end of the current entry.
                    if (file_name != String.Empty)
                    {
                        using (FileStream streamWriter = File.Create(Path.Combine(WorkDir.FullName, theEntry.Name)))
                        {

                            int size;
                            byte[] data = new byte[2048];
                            while (true)
                            {
                                size = zipInputStream.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    streamWriter.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }

                        }
                    }
                }
            }
        }
        /// <summary>
        /// 关闭并清理资源(文件)
        /// </summary>
        public void Close()
        {

            // Close may be called more than once because the Closed flag makes every call after
            // the first return at once; only the first call deletes the extracted tree.
            if (Closed)
                return;
            Closed = true;
            if (WorkDir != null && Directory.Exists(WorkDir.FullName))
            {
                FileAttributes attr = System.IO.File.GetAttributes(WorkDir.FullName);
                if (attr.HasFlag(System.IO.FileAttributes.Directory))
                {
                    Directory.Delete(WorkDir.FullName, true);
                }
                else
                {
                    File.Delete(WorkDir.FullName);
                }
            }
        }
    }
}
