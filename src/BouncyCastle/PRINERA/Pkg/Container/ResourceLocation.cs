/*
 * Resolves ST_Loc locations inside an unzipped OFD package against a current folder, which CD
 * moves and Save/Restore keep on a stack. Folders and results are written from the package root,
 * e.g. "/Doc_0/Pages/Page_0/Content.xml". Get reads the file at a location with XmlSerializer in
 * the OFD namespace.
 */
using BouncyCastle.PRINERA.Core.BasicType;
using OFDSignature.PRINERA.Core;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace BouncyCastle.PRINERA.Pkg.Container
{
    public class ResourceLocation
    {
        private readonly OFDDir ofdDir;
        private readonly Stack<string> saved = new Stack<string>();
        private string current = "/";

        public ResourceLocation(OFDDir ofdDir)
        {
            this.ofdDir = ofdDir;
        }

        public void Save()
        {
            saved.Push(current);
        }

        public void Restore()
        {
            current = saved.Pop();
        }

        /// <summary>
        /// "\\" and "/" go to the package root; other paths go from the current folder.
        /// </summary>
        public void CD(string path)
        {
            current = Resolve(path);
        }

        public string ToAbsolutePath(ST_Loc loc)
        {
            return Resolve(loc.ToString());
        }

        public ST_Loc GetAbsTo(ST_Loc loc)
        {
            return ST_Loc.GetInstance(ToAbsolutePath(loc));
        }

        public T Get<T>(ST_Loc loc)
        {
            string file = Path.Combine(ofdDir.Dir.FullName, ToAbsolutePath(loc).TrimStart('/'));
            using (FileStream stream = File.OpenRead(file))
            {
                return (T)new XmlSerializer(typeof(T), Const.OFD_NAMESPACE_URI).Deserialize(stream);
            }
        }

        /// <summary>
        /// Joins the path to the current folder unless it starts at the root, and takes out "."
        /// and ".." parts; ".." above the root stays at the root.
        /// </summary>
        private string Resolve(string path)
        {
            path = path.Replace('\\', '/');
            var parts = new List<string>();
            foreach (string part in ((path.StartsWith("/") ? "" : current) + "/" + path).Split('/'))
            {
                if (part == "..")
                {
                    if (parts.Count > 0)
                    {
                        parts.RemoveAt(parts.Count - 1);
                    }
                }
                else if (part != "" && part != ".")
                {
                    parts.Add(part);
                }
            }
            return "/" + string.Join("/", parts);
        }
    }
}
