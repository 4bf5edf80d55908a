/*
 * Holds the app's shared settings as static members. These include a local resource folder under
 * Unity's persistent data path, two server base addresses, and endpoint addresses built by
 * appending relative paths to the book server base. It also holds the App Store lookup and jump
 * addresses, key names for local storage, and cloud recognition server settings. The endpoint
 * fields depend on SERVER_URL being declared above them, because C# runs static field initializers
 * in textual order; a field moved above it would be built from null.
 */
using UnityEngine;
/// <summary>
/// Every member is static, so callers read Constant.X directly. RES_ADDRESS is static but not
/// readonly, so code elsewhere can still reassign it at runtime.
/// </summary>
public class Constant
{
    /// <summary>
    /// The result codes carry explicit values 1000 and 1002. Casting a response number to this enum
    /// gives a named member only for those two values; any other number, 1001 included, stays an
    /// unnamed value of the enum.
    /// </summary>
    public enum code { 成功 = 1000, 数据格式错误 = 1002 }
    /// <summary>
    /// 存放资源文件的路径
    /// </summary>
    public static string RES_ADDRESS = string.Concat(Application.persistentDataPath, "/");
    /// <summary>
    /// 图书城的服务器地址
    /// </summary>
    public static readonly string SERVER_URL = "https://pgc.bookserver.example/m-server/api/";
    /// <summary>
    /// 资源服务器地址
    /// </summary>
    public static readonly string DATA_URL = "http://data.bookserver.example/";
    /// <summary>
    /// 获取Token请求接口
    /// </summary>
    public static readonly string HTTP_GET_USER_TOKEN = SERVER_URL + "user/apiauth";

    /// <summary>
    /// 请求服务器图书数据
    /// </summary>
    public static readonly string HTTP_GET_BOOK_ALL_RES = SERVER_URL + "app/getBookInfoByIbsn";
    /// <summary>
    /// 请求服务器图书首页图片
    /// </summary>
    public static readonly string HTTP_GET_BOOK_FIRST_PIC = SERVER_URL + "app/getFaceImgByIbsn";
    /// <summary>
    /// 请求图书是否存在
    /// </summary>
    public static readonly string HTTP_CHECK_BOOK_EXIST = SERVER_URL + "bookmall/checkIsbn";
    /// <summary>
    /// 检查图书是否存在更新
    /// </summary>
    public static readonly string HTTP_QUERY_UPDATE_BOOK = SERVER_URL + "bookmall/queryUpdateBook";


    /// <summary>
    /// 上报激活码
    /// </summary>
    public static readonly string HTTP_CDKEY_REGISET_DEVICE = SERVER_URL + "CDKEY/regist";
    /// <summary>
    /// 获取软件信息
    /// </summary>
    public static readonly string HTTP_GET_SOFTWARE_INFO = SERVER_URL + "software/getSoftwareByName_V2";
    /// <summary>
    /// 获取AppStore版本信息
    /// </summary>
    public static readonly string HTTP_GET_APPSTORE_INFO = "https://itunes.apple.com/lookup";
    /// <summary>
    /// 跳转到AppStore的地址
    /// </summary>
    public static readonly string HTTP_JUMP_APP_STORE = "itms-apps://itunes.apple.com/cn/app/id";

    /// <summary>
    /// 获取图书音效接口
    /// </summary>
    public static readonly string HTTP_GET_BOOK_AUDIO = SERVER_URL + "tools/getMusicDataUrl";

    /// <summary>
    /// 激活的图书isbn 用于启动服务器通信
    /// </summary>
    public static readonly string BOOK_ACTIVE_KEY = "ActiveBooks";


    /// <summary>
    /// 免费的图书isbn本地存储字段
    /// </summary>
    public static readonly string[] FreeBooksIsbn = {
    };
    /// <summary>
    /// 图书本地存储字段isbn
    /// </summary>
    public static readonly string READ_BOOK_FREE_ISBN = "ReadFreeBooksISBN";

    /// <summary>
    /// 已下载的图书isbn的临时收藏
    /// </summary>
    public static readonly string[] DownloadedBookList =
{
    };
    /// <summary>
    /// 已下载的图书本地存储字段isbn
    /// </summary>
    public static readonly string DOWNLOADED_BOOK = "DownloadedBook";


    /// <summary>
    /// 图书城的店铺地址
    /// </summary>
    public static readonly string BOOK_CITY_URL = "";

    /// <summary>
    /// 用于存储APP版本号key
    /// </summary>
    public static readonly string APP_VERSION = "version";




    /// <summary>
    /// 后云识别服务器
    /// </summary>
    public static readonly string BACK_CLOUD_REPIC_SEVER = "YOUR_BACK_CLOUD_APP_ID.cn1.crs.easyar.com:8080";
    /// <summary>
    /// 后云的授权Key
    /// </summary>
    public static readonly string BACK_CLOUD_REPIC_KEY = "YOUR_BACK_CLOUD_KEY";
    /// <summary>
    /// 后云的授权Secret
    /// </summary>
    public static readonly string BACK_CLOUD_REPIC_SECRET = "YOUR_BACK_CLOUD_SECRET";

    /// <summary>
    /// 前云识别服务器
    /// </summary>
    public static readonly string FRONT_CLOUD_REPIC_SEVER = "YOUR_FRONT_CLOUD_APP_ID.cn1.crs.easyar.com:8080";
    /// <summary>
    /// 前云的授权Key
    /// </summary>
    public static readonly string FRONT_CLOUD_REPIC_KEY = "YOUR_FRONT_CLOUD_KEY";
    /// <summary>
    /// 前云的授权Secret
    /// </summary>
    public static readonly string FRONT_CLOUD_REPIC_SECRET = "YOUR_FRONT_CLOUD_SECRET";




}
