/*
 * Serializes an AudioClip as 16-bit PCM WAV bytes in memory. A 44-byte RIFF header is built from
 * the clip's channel count and frequency. Every interleaved float sample is then clamped to [-1,
 * 1] and scaled to a short.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

public static class WavUtility
{
    /// <summary>
    /// AudioClip转16位PCM的WAV数据(44字节头)
    /// </summary>
    public static byte[] FromAudioClip(AudioClip clip)
    {
        float[] samples = new float[clip.samples * clip.channels];
        clip.GetData(samples, 0);
        // Two bytes per sample, so 1 s of 16 kHz mono gives 16000 samples and 32000 data bytes.
        int dataSize = samples.Length * 2;

        using (MemoryStream stream = new MemoryStream())
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            // The RIFF size counts everything after this field: the 36 remaining header bytes plus
            // the data.
            writer.Write(36 + dataSize);
            writer.Write(Encoding.ASCII.GetBytes("WAVE"));
            writer.Write(Encoding.ASCII.GetBytes("fmt "));
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)clip.channels);
            writer.Write(clip.frequency);
            writer.Write(clip.frequency * clip.channels * 2);
            writer.Write((short)(clip.channels * 2));
            writer.Write((short)16);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(dataSize);
            for (int i = 0; i < samples.Length; i++)
            {
                // For example 0.5 becomes (short)(0.5 × 32767) = 16383. Values beyond ±1 are
                // clamped first, so -1 maps to -32767.
                writer.Write((short)(Math.Max(-1f, Math.Min(1f, samples[i])) * short.MaxValue));
            }
            writer.Flush();
            return stream.ToArray();
        }
    }
}
