#!/usr/bin/env python3
"""Makes the two singers for example/scripts/bpp.txt: on.wav sings the Lead part of
src/BarberPolePosition/Resources/BarberPolePosition/song.txt in time with the script's race, off.wav sings
A#3 throughout (far from the Tenor part it picks). Both are quiet for the script's silence calibration and
sing for its singing calibration. Usage: python3 example/scripts/bpp_wavs.py DIR"""
import math, os, struct, sys

RATE = 11025
LENGTH = 75.0           # seconds
SING_FROM = 12.0        # the script starts calibrating at about 1.3 s: quiet sampled 4.3-9.3 s, singing 12.3-17.3 s
RACE_NOTES_FROM = 26.5  # the script begins the race at about 21.5 s; the song starts 5 s later
BEAT = 60 / 90.0

def freq(semitone):     # A4 = 49
    return 440 * 2 ** ((semitone - 49) / 12)

def lead(t):
    notes = [(int(n.split(':')[0]), float(n.split(':')[1])) for n in LEAD.split()]
    total = sum(b for _, b in notes) * BEAT
    t = max(0.0, t - RACE_NOTES_FROM) % total
    for n, b in notes:
        if t < b * BEAT:
            return freq(n)
        t -= b * BEAT

def write(path, pitch):
    data = bytearray()
    phase = 0.0
    for i in range(int(LENGTH * RATE)):
        t = i / RATE
        if t < SING_FROM:
            data.append(128)
            continue
        phase += pitch(t) / RATE
        data.append(128 + int(80 * math.sin(2 * math.pi * phase)))
    with open(path, 'wb') as f:
        f.write(b'RIFF' + struct.pack('<I', 36 + len(data)) + b'WAVE')
        f.write(b'fmt ' + struct.pack('<IHHIIHH', 16, 1, 1, RATE, RATE, 1, 8))
        f.write(b'data' + struct.pack('<I', len(data)) + bytes(data))

song = os.path.join(os.path.dirname(__file__), '../../src/BarberPolePosition/Resources/BarberPolePosition/song.txt')
LEAD = [l.split('#')[0].strip() for l in open(song) if l.split('#')[0].strip()][0]
out = sys.argv[1] if len(sys.argv) > 1 else '.'
write(os.path.join(out, 'on.wav'), lead)
write(os.path.join(out, 'off.wav'), lambda t: freq(38))
print('wrote', os.path.join(out, 'on.wav'), 'and', os.path.join(out, 'off.wav'))
