/*
 * Captures one microphone into a looping AudioSource and, on each tick, measures loudness and
 * per-note spectral energy. tick reads the latest samples and spectrum, computes RMS, shifts a
 * 60-frame history, and groups FFT bins by piano key number after subtracting a noise floor. It
 * then folds those keys into 12 pitch classes to pick best_note. Calibration runs as
 * calibrationStart, then calibrationSample once after each tick, then calibrationEnd, which sets
 * the loudness threshold and the noise floor.
 */
using UnityEngine;
using UnityEngine.Audio;

using System;

namespace BarberPolePosition {
    public class MicStream {
        static float[] audio_samples = new float[735];
        /// <summary>
        /// Bin i covers i * 44100 / 8192 Hz, about 5.38 Hz per bin.
        /// </summary>
        float[] spectrum = new float[8192]; // power of two

        public static AudioMixer mixer;

        public string device;
        public string name;
        public GameObject go;
        public AudioSource src;
        public bool remove;
        public float rms;
        public const int HISTORY_LENGTH = 60;
        public float[] rms_history = new float[HISTORY_LENGTH];
        public float[,] note_history = new float[HISTORY_LENGTH,128];
        public int best_note = -1;
        public float rms_shout_sum;
        public float rms_silence_sum;
        public int rms_shout_samples;
        public int rms_silence_samples;
        public float calibration_threshold = 0.1f;
        public float[] noise_spectrum = new float[8192];

        public MicStream(GameObject parent, string device) {
            // ignore things that are probably not mics
            if(device.StartsWith("Monitor of")) return;

            this.device = device;
            name = device;
            if(name.Length > 41) name = name.Substring(0, 41) + "...";

            go = new GameObject();
            go.transform.parent = parent.transform;
            src = go.AddComponent<AudioSource>();

            if(mixer == null) {
                mixer = Assets.load<AudioMixer>("BarberPolePosition/complete silence");
            }
            // Uses the first group whose path matches "Master".
            var group = mixer.FindMatchingGroups("Master")[0];
            src.outputAudioMixerGroup = group;

            src.loop = true;
            try {
                // Records into a one-second looping clip at 44100 Hz. If Start throws, src is left
                // null.
                src.clip = Microphone.Start(device, true, 1, 44100);
            }
            catch(Exception) {
                src = null;
            }
        }
        public void tick() {
            src.GetOutputData(audio_samples, 0);
            src.GetSpectrumData(spectrum, 0, FFTWindow.BlackmanHarris);

            // RMS
            var sum = 0.0f;
            for(var i = 0; i < audio_samples.Length; i++) {
                sum += audio_samples[i] * audio_samples[i];
            }
            rms = Mathf.Sqrt(sum / audio_samples.Length);

            // Drops the oldest frame at index 0, so the newest frame always sits at HISTORY_LENGTH
            // - 1.
            for(int i = 0; i < HISTORY_LENGTH - 1; i++) {
                rms_history[i] = rms_history[i + 1];
                for(int j = 0; j < 128; j++) {
                    note_history[i, j] = note_history[i + 1, j];
                }
            }
            rms_history[HISTORY_LENGTH - 1] = rms;
            for(int i = 0; i < 128; i++) {
                note_history[HISTORY_LENGTH - 1, i] = 0;
            }

            int prev_i = -1;
            int matches = 0;
            for(int i = 0; i < spectrum.Length; i++) {
                // Example: bin 82 is about 441.4 Hz, which gives 49.06 and rounds to key 49.
                int note = Mathf.RoundToInt(freqToNote(i * 44100f / 8192f));
                if(note < 0 || note > 127) continue;
                float real = spectrum[i] - noise_spectrum[i];

                // Bins ascend, so note numbers never decrease. When a new note begins, the
                // previous note's sum is divided by its bin count to give a mean.
                if(note > prev_i) {
                    if(prev_i != -1) note_history[HISTORY_LENGTH - 1, prev_i] /= matches;
                    matches = 0;
                    prev_i = note;
                }
                note_history[HISTORY_LENGTH - 1, note] += real;
                matches++;
            }
            // Finalises the mean for the last note, which no later bin closes.
            if(prev_i != -1) note_history[HISTORY_LENGTH - 1, prev_i] /= matches;
            best_note = findBestNote();
        }

        /// <summary>
        /// Sums each key into key % 12 and returns the largest class, 0 to 11. Ties keep the lower
        /// index.
        /// </summary>
        public int findBestNote() {
            int best_i = -1;
            float best = -1;
            var notes_pc = new float[12];
            for(int i = 0; i < 128; i++) {
                notes_pc[i % 12] += note_history[HISTORY_LENGTH - 1, i];
            }
            for(int i = 0; i < 12; i++) {
                if(best_i == -1 || notes_pc[i] > best) {
                    best_i = i;
                    best = notes_pc[i];
                }
            }
            return best_i;
        }

        public static float freqToNote(float freq) {
            // Key 49 is 440 Hz, and each octave adds 12; 880 Hz gives 61.
            return 49 + 12 * Mathf.Log(freq / 440) / Mathf.Log(2);
        }
        public void calibrationStart() {
                rms_shout_samples = 0;
                rms_shout_sum = 0;
                rms_silence_samples = 0;
                rms_silence_sum = 0;
                for(int i = 0; i < 8192; i++) {
                    noise_spectrum[i] = 0;
                }
        }
        /// <summary>
        /// Reads rms and spectrum from the most recent tick.
        /// </summary>
        public void calibrationSample(bool shout) {
            if(!shout) {
                rms_silence_samples++;
                rms_silence_sum += rms;
                for(int i = 0; i < 8192; i++) {
                    noise_spectrum[i] += spectrum[i];
                }
            }
            else {
                rms_shout_samples++;
                rms_shout_sum += rms;
            }
        }
        public void calibrationEnd() {
            // Uses a 25/75 blend of the shout and silence means. Example: a shout mean of 0.4 and
            // a silence mean of 0.02 give 0.1 + 0.015 = 0.115.
            calibration_threshold = rms_shout_sum / rms_shout_samples * 0.25f
                                    + rms_silence_sum / rms_silence_samples * 0.75f;
            for(int i = 0; i < 8192; i++) {
                // Turns the summed silent spectra into their mean, which tick subtracts per bin.
                noise_spectrum[i] /= rms_silence_samples;
            }
        }
    }
}
