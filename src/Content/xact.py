#!/usr/bin/env python3
"""Writes the XACT placeholders that Game1 loads: audio.xgs (categories Global, Default, Music),
Wave Bank.xwb (three silent 16-bit PCM waves) and Sound Bank.xsb (one simple cue a name, each
playing one of those waves), in the binary layout MonoGame's AudioEngine, WaveBank and SoundBank
read. No XACT tool runs on Linux. Run it from this folder."""
import struct

RATE = 22050
WAVES = [0.1, 2.0, 4.0]  # seconds of silence: click, narration, music track
CATEGORIES = ["Global", "Default", "Music"]
CUES = ([("track%d" % i, 2, 2) for i in range(3)]  # (name, wave, category)
        + [("click_press", 0, 1), ("click_nav", 0, 1)]
        + [("Nursery Rhymes_%d" % i, 1, 1) for i in range(1, 31)]
        + [("Nursery Rhymes_Welcome 01", 1, 1), ("Nursery Rhymes_Select 01", 1, 1)])
BANK = b"Wave Bank"
ZERO_DB = 0xB4  # XACT's volume byte for 0 dB


def settings():
    names = b"".join(c.encode() + b"\0" for c in CATEGORIES)
    cats_offset = 77
    names_offset = cats_offset + 10 * len(CATEGORIES)
    header = struct.pack("<4sHHHIIBHHHHHHHIIIIIIIIIII", b"XGSF", 46, 42, 0, 0, 0, 1,
                         len(CATEGORIES), 0, 0, 0, 0, 0, 0,
                         cats_offset, 0, 0, 0, 0, 0, names_offset, 0, 0, 0, 0)
    # max instances (0xff: no limit), fade in, fade out (ms), instance flags, unknown, volume, visibility
    cats = b"".join(struct.pack("<BHHBHBB", 0xFF, 0, 0, 0, 0, ZERO_DB, 0x2) for _ in CATEGORIES)
    return header + cats + names


def wave_bank():
    datas = [b"\0" * (int(RATE * s) * 2) for s in WAVES]
    # format: codec PCM (0), 1 channel, sample rate, block align 2, 16 bits
    fmt = 0 | (1 << 2) | (RATE << 5) | (2 << 23) | (1 << 31)
    bank_offset, entries_offset = 52, 52 + 84
    play_offset = entries_offset + 24 * len(WAVES)
    entries, offset = b"", 0
    for d in datas:
        entries += struct.pack("<iIiiii", 0, fmt, offset, len(d), 0, 0)
        offset += len(d)
    header = struct.pack("<4sii", b"WBND", 46, 44) + struct.pack(
        "<10i", bank_offset, 84, entries_offset, len(entries), 0, 0, 0, 0, play_offset, offset)
    bank = struct.pack("<ii64siii", 0, len(WAVES), BANK, 24, 64, 1)
    return header + bank + entries + b"".join(datas)


def sound_bank():
    names = b"".join(c[0].encode() + b"\0" for c in CUES)
    bank_names_offset = 74
    names_offset = bank_names_offset + 64
    cues_offset = names_offset + len(names)
    sounds_offset = cues_offset + 5 * len(CUES)
    header = struct.pack("<4sHHHIIBHHHHBHHHIIIIIIIIII", b"SDBK", 46, 43, 0, 0, 0, 1,
                         len(CUES), 0, 0, len(CUES), 1, len(CUES), len(names), 0,
                         cues_offset, 0, names_offset, 0, 0, 0, bank_names_offset, 0, 0, sounds_offset)
    cues = b"".join(struct.pack("<BI", 0, sounds_offset + 12 * i) for i in range(len(CUES)))
    # flags (simple), category, volume, pitch, priority, filter, wave index, wave bank index
    sounds = b"".join(struct.pack("<BHBhBHHB", 0, cat, ZERO_DB, 0, 0, 0, wave, 0) for _, wave, cat in CUES)
    return header + struct.pack("64s", BANK) + names + cues + sounds


for name, data in [("audio.xgs", settings()), ("Wave Bank.xwb", wave_bank()), ("Sound Bank.xsb", sound_bank())]:
    with open(name, "wb") as f:
        f.write(data)
