/*
 * Holds plain public state about the book currently recognised; nothing here computes anything, so
 * other code fills and reads these fields.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 当前识别到的书籍信息
/// </summary>
public class BookInfo
{
    public enum Type
    {
        None,
        Book,
        Card,
        Model
    }

    public string BookId;
    public string BookName;
    public string Isbn;
    /// <summary>
    /// Defaults to None, the enum's first member, until assigned.
    /// </summary>
    public Type BookType;
    /// <summary>
    /// Starts null, unlike the two dictionaries below, which start empty.
    /// </summary>
    public string[] DataIdList;

    /// <summary>
    /// dataId -> 开始时间(ms), 结束时间(ms), dataPath
    /// </summary>
    public Dictionary<string, string[]> MusicInfo = new Dictionary<string, string[]>();

    /// <summary>
    /// dataId -> 识别图名字
    /// </summary>
    public Dictionary<string, string[]> DataIdToIsbn = new Dictionary<string, string[]>();

    public string LastDataId;
    public AudioClip Audio;
}
