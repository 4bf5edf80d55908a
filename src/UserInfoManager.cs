/*
 * Keeps the user's local cache in PlayerPrefs: lists are stored as one '|'-separated string, and
 * the app version and each book's version are stored as numbers. Book versions use the ISBN itself
 * as the key. The list getters return null, not an empty array, when nothing is stored, so callers
 * must check for null. Account, password and token are held in memory only.
 */
using UnityEngine;

/// <summary>
/// 存储用户本地缓存,主要与服务器交互，检查用户是否有权限
/// </summary>
public class UserInfoManager : Singleton<UserInfoManager>
{
    /// <summary>
    /// 同学百科账号
    /// </summary>
    string _userAccount = "demo_user";

    /// <summary>
    /// 用户密码
    /// </summary>
    string _userPsw = "YOUR_PASSWORD";

    /// <summary>
    /// 用户token
    /// </summary>
    public string UserToken = string.Empty;

    /// <summary>
    /// 获取登录账号
    /// </summary>
    public string UserAccount
    {
        get
        {
            return _userAccount;
        }
    }

    /// <summary>
    /// 获取登录密码
    /// </summary>
    public string UserPsw
    {
        get
        {
            return _userPsw;
        }
    }


    /// <summary>
    /// 用户设置参数-最大下载绘本数量 - 因过审无法从服务器获取
    /// </summary>
    public int MaxNum_BookDownloadedLimit = 50;

    /// <summary>
    /// 获取试读的书籍isbn
    /// </summary>
    /// <returns></returns>
    public string[] GetReadFreeBookIsbn()
    {
        string isbn = PlayerPrefs.GetString(Constant.READ_BOOK_FREE_ISBN, string.Empty);

        if (string.IsNullOrEmpty(isbn))
        {
            return null;
        }
        else
        {
            // Split keeps order and duplicates, e.g. "111|222|111" gives three entries.
            string[] isbns = isbn.Split('|');
            return isbns;
        }
    }

    /// <summary>
    /// 缓存下载的试读绘本ISBN
    /// </summary>
    /// <param name="isbn"></param>
    public void SetReadFreeBookIsbn(string isbn)
    {
        string isbns = PlayerPrefs.GetString(Constant.READ_BOOK_FREE_ISBN, string.Empty);

        if (string.IsNullOrEmpty(isbns))
        {
            isbns = isbn;
        }
        else
        {
            // Appends without checking for duplicates, e.g. stored "111" plus "222" becomes
            // "111|222".
            isbns += ("|" + isbn);
        }

        PlayerPrefs.SetString(Constant.READ_BOOK_FREE_ISBN, isbns);
    }

    /// <summary>
    /// 获取下载过的绘本
    /// </summary>
    /// <returns></returns>
    public string[] GetDownloadedBookList()
    {
        string booklist = PlayerPrefs.GetString(Constant.DOWNLOADED_BOOK, string.Empty);

        if (string.IsNullOrEmpty(booklist))
        {
            return null;
        }
        else
        {
            string[] books = booklist.Split('|');
            return books;
        }
    }

    /// <summary>
    /// 记录下载过的绘本
    /// </summary>
    /// <param name="str"></param>
    public void SetDownloadedBookList(string str)
    {
        // Null or empty input is ignored, so this method can't clear the stored list.
        if (!string.IsNullOrEmpty(str))
        {
            PlayerPrefs.SetString(Constant.DOWNLOADED_BOOK, str);
        }
    }

    /// <summary>
    /// 获取已缓存的本地Android应用的版本
    /// </summary>
    /// <returns></returns>
    public int GetCacheAppVersion()
    {
        // Returns 0 when no version has ever been cached.
        return PlayerPrefs.GetInt(Constant.APP_VERSION, 0);
    }


    /// <summary>
    /// 缓存本地Android应用的版本
    /// </summary>
    /// <param name="version"></param>
    public void SetCacheAppVersion(int version)
    {
        PlayerPrefs.SetInt(Constant.APP_VERSION, version);
    }

    /// <summary>
    /// 缓存绘本的版本
    /// </summary>
    /// <param name="isbn"></param>
    /// <param name="version"></param>
    public void SetBookVersion(string isbn, string version)
    {
        long bookVersion = 0;

        // A leading "V" is stripped before parsing, so "V12" is stored as "12". A value such as
        // "1.2" fails to parse, is reported, and leaves the old value in place.
        if (long.TryParse(version.Replace("V", string.Empty), out bookVersion))
        {
            PlayerPrefs.SetString(isbn, bookVersion + string.Empty);
        }
        else
        {
            BuglyAgent.ReportException(null, "========>isbn:" + isbn + "该书本的版本格式错误！-----" + version);
        }
    }

    /// <summary>
    /// 获取已缓存的绘本版本
    /// </summary>
    /// <param name="isbn"></param>
    /// <returns></returns>
    public long GetBookVersion(string isbn)
    {
        long bookVersion = 0;
        // A missing key gives "0" and so version 0. Values written by SetBookVersion are always
        // digits, so only another writer of that key can make the parse fail.
        string serverVerson = PlayerPrefs.GetString(isbn, "0");

        if (long.TryParse(serverVerson, out bookVersion))
        {
            return bookVersion;
        }
        else
        {
            BuglyAgent.ReportException(null, "========>isbn:" + isbn + "该书本的版本格式错误！-----V" + serverVerson);
            return 0;
        }
    }
}
