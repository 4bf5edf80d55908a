/*
 * Records a short clip from the default microphone and plays it back when recording stops. The
 * clip can be sent as WAV with a signed form to a word-scoring web service, or turned into 16-bit
 * PCM bytes. StartRecord must run before WordSpokenTest or GetClipData, since both read the clip
 * it creates.
 */
using System;
using UnityEngine;
using LitJson;
using System.Security.Cryptography;
using System.Text;
using System.IO;

public class OralEnglishTesting : MonoBehaviour
{   
    private AudioClip _clip;

    private static Action<int, JsonData> cs;

    /// <summary>
    /// 英文朗读测试
    /// </summary>
    public void WordSpokenTest()
    {                 
        if (!Directory.Exists(Constant.RES_ADDRESS + "Audio"))
        {
            Directory.CreateDirectory(Constant.RES_ADDRESS + "Audio");
        }       

        WWWForm form = new WWWForm();
        long timeStamp = MyUtils.GetTimeStamp(true);
        Debug.Log("时间戳" + timeStamp);
        form.AddField("appKey", "YOUR_APP_KEY");
        form.AddField("timeStamp", timeStamp.ToString());
        // The signature is the lowercase SHA1 hex of key, timestamp and secret joined together,
        // matching the timeStamp field sent.
        form.AddField("sig", SHA1("YOUR_APP_KEY" + timeStamp + "YOUR_APP_SECRET"));
        form.AddField("type", "en.word.score");
        form.AddField("refText", "English");
        form.AddBinaryData("audioFile", WavUtility.FromAudioClip(_clip));
        form.AddField("audioType", "wav");        
        UnitySingleton<WWWUtils>.Instance.SendHttpRequest("http://pelvanix.com/api/english/", form, (code, json) =>
        {
        });
    }   

    /// <summary>
    /// Stops all playback and any earlier recording first. The new clip is non-looping, 3 s at
    /// 16000 Hz, so 48000 samples per channel.
    /// </summary>
    public void StartRecord()
    {
        UnitySingleton<AudioManager>.Instance.StopAll();
        Microphone.End(null);
        _clip = Microphone.Start(null, false, 3, 16000);
        Debug.Log("开始录音");
    }

    /// <summary>
    /// Acts only while recording, then plays the clip back.
    /// </summary>
    public void StopRecord()
    {
        if (Microphone.IsRecording(null))
        {
            Microphone.End(null);
            Debug.Log("结束录音");
            UnitySingleton<AudioManager>.Instance.PlaySound(_clip);
        }
    }

    /// <summary>
    /// Scales each sample from the -1 to 1 range by 32767 and writes it as two bytes in
    /// BitConverter's machine order; 0.5 becomes 16383. Returns null when there is no clip.
    /// </summary>
    public byte[] GetClipData()
    {
        if (_clip == null)
        {
            Debug.Log("缺少音频资源！");
            return null;
        }
        //音频采样数据
        float[] samples = new float[_clip.samples];
        _clip.GetData(samples, 0);
        //音频格式为PCM格式16位有符号整数
        byte[] outData = new byte[samples.Length * 2];
        //值范围
        int rescaleFactor = short.MaxValue;
        for (int i = 0; i < samples.Length; i++)
        {
            short temshort = (short)(samples[i] * rescaleFactor);
            byte[] temdata = BitConverter.GetBytes(temshort);
            outData[i * 2] = temdata[0];
            outData[i * 2 + 1] = temdata[1];
        }

        if (outData == null || outData.Length <= 0)
        {
            Debug.Log("获取音频数据失败！");
            return null;
        }

        return outData;
    }

    /// <summary>
    /// Returns the 40-character lowercase hex digest of the UTF-8 text; failures are rethrown with
    /// the message prefixed.
    /// </summary>
    public static string SHA1(string content)
    {
        try
        {
            SHA1 sha1 = new SHA1CryptoServiceProvider();
            byte[] bytes_in = Encoding.UTF8.GetBytes(content);
            byte[] bytes_out = sha1.ComputeHash(bytes_in);
            string result = BitConverter.ToString(bytes_out);
            result = result.Replace("-", "");
            result = result.ToLower();
            return result;
        }
        catch (Exception ex)
        {
            throw new Exception("SHA1加密出错：" + ex.Message);
        }
    }
}
