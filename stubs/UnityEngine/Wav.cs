// Stand-in for Unity's audio import of .wav files (PCM, 8/16-bit, mono or stereo), and for the sound card's
// output as a file: the runner can write what is heard to a 16-bit stereo WAV.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Wav
    {
        // The samples of a PCM WAV file as an AudioClip (interleaved floats in -1..1).
        public static AudioClip Read(byte[] bytes, string name)
        {
            var r = new BinaryReader(new MemoryStream(bytes));
            if (System.Text.Encoding.ASCII.GetString(r.ReadBytes(4)) != "RIFF") throw new InvalidDataException(name + ": not a WAV file");
            r.ReadInt32();
            if (System.Text.Encoding.ASCII.GetString(r.ReadBytes(4)) != "WAVE") throw new InvalidDataException(name + ": not a WAV file");
            int channels = 1, rate = 44100, bits = 16;
            while (r.BaseStream.Position + 8 <= bytes.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(r.ReadBytes(4));
                int size = r.ReadInt32();
                long next = r.BaseStream.Position + size + (size & 1);
                if (id == "fmt ")
                {
                    if (r.ReadInt16() != 1) throw new InvalidDataException(name + ": only PCM WAV files are read");
                    channels = r.ReadInt16();
                    rate = r.ReadInt32();
                    r.ReadInt32(); r.ReadInt16();
                    bits = r.ReadInt16();
                }
                else if (id == "data")
                {
                    size = (int)Math.Min(size, bytes.Length - r.BaseStream.Position);
                    int count = size / (bits / 8);
                    var data = new float[count - count % channels];
                    for (int i = 0; i < data.Length; i++)
                        data[i] = bits == 8 ? (r.ReadByte() - 128) / 128f : r.ReadInt16() / 32768f;
                    var clip = AudioClip.Create(name, data.Length / channels, channels, rate, false);
                    clip.SetData(data, 0);
                    return clip;
                }
                r.BaseStream.Position = next;
            }
            throw new InvalidDataException(name + ": WAV file without data");
        }

        // Interleaved stereo floats at 44100 Hz to a 16-bit PCM WAV file.
        public static void Write(string path, float[] stereo, int count)
        {
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + count * 2); w.Write("WAVE".ToCharArray());
                w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)2); w.Write(44100); w.Write(44100 * 4); w.Write((short)4); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(count * 2);
                for (int i = 0; i < count; i++) w.Write((short)Math.Round(Mathf.Clamp(stereo[i], -1f, 1f) * 32767));
            }
        }
    }
}
