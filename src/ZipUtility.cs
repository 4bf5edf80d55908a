/*
 * Extracts an in-memory zip archive into folder, creating the folder and each entry's parent
 * directory, then calls callback synchronously after every entry is written. The password argument
 * is never read.
 */
using System;
using System.IO;
using System.IO.Compression;

public static class ZipUtility
{
    /// <summary>
    /// 解压到folder(不存在则创建)，完成后回调；password暂不使用
    /// </summary>
    public static void UnZip(byte[] bytes, string folder, string password, Action callback)
    {
        string root = Path.GetFullPath(folder);
        Directory.CreateDirectory(root);
        using (ZipArchive zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
        {
            foreach (ZipArchiveEntry entry in zip.Entries)
            {
                // Backslash separators become slashes, so such entries still nest into subfolders
                // and are treated as directories when they end with one.
                string entryName = entry.FullName.Replace('\\', '/');
                string path = Path.GetFullPath(Path.Combine(root, entryName));
                if (entryName.EndsWith("/"))
                {
                    Directory.CreateDirectory(path);
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (Stream input = entry.Open())
                using (FileStream output = File.Create(path))
                {
                    input.CopyTo(output);
                }
            }
        }
        if (callback != null)
        {
            callback();
        }
    }
}
