// Stand-in for the analysis behind AudioSource.GetSpectrumData: a window over the last samples played and a
// radix-2 FFT; the magnitudes are scaled so that a sine of amplitude A peaks near A.
using System;

namespace UnityEngine
{
    public enum FFTWindow { BlackmanHarris = 5 }

    internal static class Spectrum
    {
        static double[] window, cos, sin;

        // samples.Length (a power of two) bins from 0 to half the sample rate, of the 2*samples.Length values in x.
        internal static void Magnitudes(float[] x, float[] samples)
        {
            int n = x.Length;
            if (window == null || window.Length != n)
            {
                window = new double[n]; cos = new double[n / 2]; sin = new double[n / 2];
                for (int i = 0; i < n; i++)
                {
                    double a = 2 * Math.PI * i / (n - 1);
                    window[i] = 0.35875 - 0.48829 * Math.Cos(a) + 0.14128 * Math.Cos(2 * a) - 0.01168 * Math.Cos(3 * a); // Blackman-Harris
                }
                for (int k = 0; k < n / 2; k++) { cos[k] = Math.Cos(-2 * Math.PI * k / n); sin[k] = Math.Sin(-2 * Math.PI * k / n); }
            }
            var re = new double[n];
            var im = new double[n];
            double sum = 0;
            for (int i = 0; i < n; i++) { re[i] = x[i] * window[i]; sum += window[i]; }
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1) j ^= bit;
                j ^= bit;
                if (i < j) { var t = re[i]; re[i] = re[j]; re[j] = t; }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                int step = n / len;
                for (int i = 0; i < n; i += len)
                    for (int k = 0; k < len / 2; k++)
                    {
                        double cr = cos[k * step], ci = sin[k * step];
                        int a = i + k, b = i + k + len / 2;
                        double tr = re[b] * cr - im[b] * ci, ti = re[b] * ci + im[b] * cr;
                        re[b] = re[a] - tr; im[b] = im[a] - ti;
                        re[a] += tr; im[a] += ti;
                    }
            }
            for (int k = 0; k < samples.Length; k++) samples[k] = (float)(2 * Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / sum);
        }
    }
}
