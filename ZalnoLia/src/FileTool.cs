/*
 * Helpers for the local file system and for turning local paths into web-style paths. They check
 * extensions against fixed lists, delete or walk folder trees, and build paths relative to an
 * ancestor folder with a given name. They also pick names that do not collide with existing files
 * or folders, strip invalid characters, and copy a byte range between streams. The only shared
 * state is the set of read-only extension arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace ZalnoLia
{
    public static class FileTool
    {
        #region static
        public static readonly string[] VideoExtension = new string[] { ".mp4", ".avi", ".flv", ".ts", ".mov", ".wmv", ".mkv", ".rmvb", ".rm", ".mpg", ".vod", ".swf", ".3gp" };
        public static readonly string[] PictureExtension = new string[] { ".ico", ".jpg", ".png", ".gif", ".bmp", ".jpeg", ".webp", ".psd", ".tif", ".xbm", ".pjp", ".svgz", ".jfif", ".tiff", ".raw", ".svg", ".pjpeg", ".avif" };
        public static readonly string[] AudioExtension = new string[] { ".mp3", ".wmv", ".wma", ".mp2", ".flac", ".midi", ".ra", ".ape", ".aac", ".cda", ".mid", ".aif", ".aiff" };
        public static readonly string[] RarExtension = new string[] { ".rar", ".zip", ".7z", ".gz", ".xz", ".bz2", ".tar" };
        public static readonly string[] DocumentExtension = new string[] { ".txt", ".doc", ".docx", ".ppt", ".pptx", ".pdf", ".ods", ".xls", ".xlsx", ".xltx", ".xltm", ".xlsb", ".xps" };

        /// <summary>
        /// Each check expects an extension with its leading dot, as Path.GetExtension returns it,
        /// and compares it in lowercase; null gives false. ".wmv" is in both the video and audio
        /// lists, so it passes both checks.
        /// </summary>
        public static bool IsMediaFile(this string fileend) => VideoExtension.Contains(fileend?.ToLower() ?? string.Empty);
        public static bool IsPictureFile(this string fileend) => PictureExtension.Contains(fileend?.ToLower() ?? string.Empty);
        /// <summary>
        /// Also accepts split-archive endings such as ".part1". That prefix test is case-sensitive.
        /// </summary>
        public static bool IsRarFile(this string fileend) => RarExtension.Contains(fileend?.ToLower() ?? string.Empty) || fileend?.StartsWith(".part") == true;
        public static bool IsAudioFile(this string fileend) => AudioExtension.Contains(fileend?.ToLower() ?? string.Empty);
        public static bool IsDocumentFile(this string fileend) => DocumentExtension.Contains(fileend?.ToLower() ?? string.Empty);
        /// <summary>
        /// A missing folder returns quietly. Files are removed first, then subfolders are handled
        /// recursively, before the final recursive Directory.Delete.
        /// </summary>
        public static void DeleteLocalFolder(string path)
        {
            if (!Directory.Exists(path))
                return;
            foreach (var file in Directory.GetFiles(path, "*", SearchOption.TopDirectoryOnly))
            {
                File.Delete(file);
            }
            foreach (var f in Directory.GetDirectories(path))
                DeleteLocalFolder(f);
            Directory.Delete(path, true);
        }
        /// <summary>
        /// Walks depth first and adds matching folders to outlist. Children are visited before the
        /// parent is tested, so folders inside a hidden or system folder can still be added even
        /// though that folder is skipped. Any exception, such as denied access, silently skips that
        /// folder and its whole subtree.
        /// </summary>
        public static void ListDir(this IEnumerable<DirectoryInfo> idirs, Func<DirectoryInfo, bool> match, ref List<DirectoryInfo> outlist)
        {
            foreach (var d in idirs)
            {
                try
                {
                    d.GetDirectories("*", SearchOption.TopDirectoryOnly).ListDir(match, ref outlist);
                    if (!d.Exists || d.Attributes.HasFlag(FileAttributes.System) || d.Attributes.HasFlag(FileAttributes.Hidden))
                        continue;
                    if (match(d))
                        outlist.Add(d);
                }
                catch
                {
                    //ignore
                }
            }
        }
        /// <summary>
        /// Climbs parents until one is named rootdir and joins the collected names. For
        /// ...\wwwroot\img\a this gives "\img\a", and for wwwroot itself just "\". If no ancestor
        /// has that name, the climb runs up to the file system root.
        /// </summary>
        public static string GetRelativePath(this DirectoryInfo dinfo, string rootdir = "wwwroot", string split = @"\", bool encoding = false)
        {
            var dslist = new List<string>();
            while (dinfo != null && dinfo.Name != rootdir)
            {
                dslist.Insert(0, encoding ? HttpTool.UrlEncode(dinfo.Name) : dinfo.Name);
                dinfo = dinfo.Parent;
            }
            return split + string.Join(split, dslist);
        }
        /// <summary>
        /// Uses the same climb as for folders but starts from the file's own name and defaults to
        /// '/' with URL encoding. For example, wwwroot\img\x.png gives "/img/x.png".
        /// </summary>
        public static string GetRelativePath(this FileInfo finfo, string rootdir = "wwwroot", string split = "/", bool encoding = true)
        {
            string fname = finfo?.Name ?? "";
            var dslist = new List<string> { encoding ? HttpTool.UrlEncode(fname) : fname };
            var current = finfo?.Directory;
            while (current != null && current.Name != rootdir)
            {
                dslist.Insert(0, encoding ? HttpTool.UrlEncode(current.Name) : current.Name);
                current = current.Parent;
            }
            return split + string.Join(split, dslist);
        }
        /// <summary>
        /// If foname is free, its path is returned. Otherwise a number counting from 0 is appended,
        /// so with "data" taken the candidates are "data0", "data1" and so on. The folder is
        /// created only when create is true.
        /// </summary>
        public static string GetSafeFolder(this string path, string foname,bool create = false)
        {
            var targetpath = Path.Combine(path, foname);
            if (!Directory.Exists(targetpath))
            {
                if (create)
                    Directory.CreateDirectory(targetpath);
                return targetpath;
            }
            for (int i = 0; i < int.MaxValue; i++)
            {
                targetpath = Path.Combine(path, foname+i);
                if (!Directory.Exists(targetpath))
                {
                    if (create)
                        Directory.CreateDirectory(targetpath);
                    return targetpath;
                }
            }
            return null;
        }
        /// <summary>
        /// The number goes before the extension, so with "a.txt" taken the candidates are "a0.txt",
        /// "a1.txt" and so on. fm receives the bare name that was chosen.
        /// </summary>
        public static string GetSafeFileName(this string path, string fname,out string fm)
        {
            var targetpath = Path.Combine(path, fname);
            fm = fname;
            if (!File.Exists(targetpath))
            {
                return targetpath;
            }
            var f = Path.GetFileNameWithoutExtension(fname);
            var e = Path.GetExtension(fname);
            for (int i = 0; i < int.MaxValue; i++)
            {
                fm = f + i + e;
                targetpath = Path.Combine(path, fm);
                if (!File.Exists(targetpath))
                {
                    return targetpath;
                }
            }
            return null;
        }

        /// <summary>
        /// Names the file after the current time down to ten-millionths of a second. If that name
        /// exists, the method calls itself until the clock yields a free one.
        /// </summary>
        public static string GetADateFileNameFromPath(this string wordpath,string exet)
        {
            var path = $"{wordpath.TrimEnd('\\')}\\{DateTime.Now:yyyy-MM-dd-HH-mm-ss-fffffff}{exet}";
            if (!File.Exists(path))
                return path;
            return GetADateFileNameFromPath(wordpath,exet);
        }
        /// <summary>
        /// Tries formatName with 0 up to 999998 and returns only the name, not the combined path.
        /// If every name is taken, it throws.
        /// </summary>
        public static string GetUniqueFileNameAt(this string path, Func<int,string> formatName)
        {
            for(int i = 0; i < 999999; i++)
            {
                var fname = formatName(i);
                if(!File.Exists(Path.Combine(path, fname)))
                    return fname;
            }
            throw new Exception("无法获取唯一文件名");
        }
        /// <summary>
        /// Builds a regex character class from the platform's invalid characters plus others,
        /// removes every match and trims. With the defaults, "a:b/c " becomes "abc".
        /// </summary>
        public static string ReplacePathInvalidChars(this string path,string others = "\\/:")
        {
            var regexSearch = new string(Path.GetInvalidPathChars()) + others;
            var r = new Regex($"[{Regex.Escape(regexSearch)}]");
            return r.Replace(path, string.Empty).Trim();
        }

        public static string ReplaceFilenameInvalidChars(this string fname, string others = "\\/:")
        {
            var regexSearch = new string(Path.GetInvalidFileNameChars()) + others;
            var r = new Regex($"[{Regex.Escape(regexSearch)}]");
            return r.Replace(fname, string.Empty).Trim();
        }
        /// <summary>
        /// Gives the same result as the FileInfo overload of GetRelativePath with its defaults. It
        /// collects names from the file upward and then reverses them.
        /// </summary>
        public static string LocalPathToUri(this FileInfo lf,string rootname = "wwwroot")
        {

            List<string> tag = new List<string>();
            tag.Add(HttpTool.UrlEncode(lf.Name));
            var dinfo = lf.Directory;
            while (dinfo != null && dinfo.Name != rootname)
            {
                tag.Add(HttpTool.UrlEncode(dinfo.Name));
                dinfo = dinfo.Parent;
            }
            var res = "";
            tag.Reverse();
            foreach (var t in tag)
                res += '/' + t;
            return res;
        }
        /// <summary>
        /// Seeks to st and copies in blocks of at most 4096 bytes while st is below ed, treating ed
        /// as inclusive. For st 0 and ed 9999, the requested blocks are 4096, 4096 and 1808 bytes,
        /// 10000 in total.
        /// </summary>
        public static void CopyTo(this Stream filestream, Stream outstream,long st,long ed)
        {
            filestream.Seek(st, SeekOrigin.Begin);
            byte[] block = new byte[4096];
            while (st < ed)
            {
                int bwin = (int)Math.Min(ed - st + 1, 4096);
                var r = filestream.Read(block, 0, bwin);
                outstream.Write(block, 0, r);
                st += bwin;
            }
        }
        #endregion
    }
}
