/*
 * Switches a panel between its city and scanner child views, and ShowTip writes text into the tip
 * label and reveals it. The scan button hides city and shows scanner, and ReturnCityPanel reverses
 * that. Children are looked up once in Awake, so they must exist under these names by then.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 书城界面：city为书城，scanner为条形码扫描，tip为查询结果
/// </summary>
public class BookCityPanel : MonoBehaviour
{
    GameObject _city;
    GameObject _scanner;
    Text _tip;

    void Awake()
    {
        _city = transform.Find("city").gameObject;
        _scanner = transform.Find("scanner").gameObject;
        _tip = transform.Find("tip").GetComponent<Text>();

        MyUtils.AddButtonListener(transform.Find("city/scan"), () =>
        {
            _city.SetActive(false);
            _scanner.SetActive(true);
        });
    }

    public void ReturnCityPanel()
    {
        _scanner.SetActive(false);
        _city.SetActive(true);
    }

    public void ShowTip(string text)
    {
        _tip.text = text;
        _tip.gameObject.SetActive(true);
    }
}
