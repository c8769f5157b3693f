#!/usr/bin/env python3
"""Simulated TRM instrument: a stand-in for the real devices on a serial line.

It opens a pseudo-terminal, links it at the path it is given (default /tmp/ttyTRM0) and answers
Modbus read-register requests (functions 3 and 4) in RTU framing, or in ASCII framing with
--ascii, for the slave addresses it is given. Its register map is the union of the program's
instrument templates (src/TORVIFEN/EmbeddedResources/Templates/*.json):

- a float32 parameter at register R of slave A reads 10*A + (R & 0xFF) + 2*sin(2*pi*t/60),
  t in seconds, sent low word first, each register high byte first (as DeviceParameter decodes);
- any other parameter holds a 16-bit value: A in the high byte, (t // 10) % 256 in the low one.

A request for registers that no template names gets exception 2, another function exception 1,
a slave address it does not serve (or a frame with a bad checksum) no answer at all.
Python 3 standard library only.
"""
import argparse
import glob
import json
import math
import os
import select
import struct
import time
import tty

HERE = os.path.dirname(os.path.abspath(__file__))
TEMPLATES = os.path.join(HERE, "..", "src", "TORVIFEN", "EmbeddedResources", "Templates", "*.json")


def load_register_map():
    """Register number -> (first register of its parameter, format)."""
    registers = {}
    for path in glob.glob(TEMPLATES):
        with open(path, encoding="utf-8") as f:
            for parameter in json.load(f)["parameters"]:
                start = int(parameter["address"], 16)
                fmt = parameter["format"].lower()
                for register in range(start, start + (2 if fmt == "float32" else 1)):
                    registers[register] = (start, fmt)
    return registers


def crc16(data):
    crc = 0xFFFF
    for byte in data:
        crc ^= byte
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return crc


def lrc(data):
    return (-sum(data)) & 0xFF


def register_value(registers, slave, register, now):
    start, fmt = registers[register]
    if fmt != "float32":
        return (slave << 8 | int(now // 10) % 256) & 0xFFFF
    value = 10 * slave + (start & 0xFF) + 2 * math.sin(2 * math.pi * now / 60)
    high, low = struct.unpack(">HH", struct.pack(">f", value))
    return low if register == start else high


def answer(message, slaves, registers):
    """Reply message (without checksum) to a request message, or None for no answer."""
    if len(message) < 2 or message[0] not in slaves:
        return None
    slave, function = message[0], message[1]
    if function not in (3, 4) or len(message) != 6:
        return bytes([slave, function | 0x80, 1])
    start, count = struct.unpack(">HH", message[2:6])
    wanted = range(start, start + count)
    if count == 0 or any(r not in registers for r in wanted):
        return bytes([slave, function | 0x80, 2])
    now = time.time()
    data = b"".join(struct.pack(">H", register_value(registers, slave, r, now)) for r in wanted)
    return bytes([slave, function, len(data)]) + data


def rtu_frames(fd):
    """Frames are split by silence on the line, as RTU does."""
    buffer = b""
    while True:
        ready, _, _ = select.select([fd], [], [], 0.005 if buffer else None)
        if ready:
            buffer += os.read(fd, 256)
        elif buffer:
            yield buffer
            buffer = b""


def ascii_frames(fd):
    buffer = b""
    while True:
        buffer += os.read(fd, 256)
        while b"\n" in buffer:
            line, buffer = buffer.split(b"\n", 1)
            yield line.strip()


def serve(fd, slaves, registers, use_ascii):
    for frame in (ascii_frames(fd) if use_ascii else rtu_frames(fd)):
        if use_ascii:
            try:
                raw = bytes.fromhex(frame[1:].decode("ascii")) if frame.startswith(b":") else b""
            except ValueError:
                continue
            if len(raw) < 2 or lrc(raw[:-1]) != raw[-1]:
                continue
            reply = answer(raw[:-1], slaves, registers)
            if reply is not None:
                os.write(fd, b":" + (reply + bytes([lrc(reply)])).hex().upper().encode() + b"\r\n")
        else:
            if len(frame) < 4 or crc16(frame[:-2]) != int.from_bytes(frame[-2:], "little"):
                continue
            reply = answer(frame[:-2], slaves, registers)
            if reply is not None:
                os.write(fd, reply + crc16(reply).to_bytes(2, "little"))


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--link", default="/tmp/ttyTRM0", help="path the pseudo-terminal is linked at")
    parser.add_argument("--addresses", default="1,2", help="slave addresses served, comma separated")
    parser.add_argument("--ascii", action="store_true", help="Modbus ASCII framing instead of RTU")
    args = parser.parse_args()

    master, slave = os.openpty()
    tty.setraw(slave)
    tty.setraw(master)
    if os.path.lexists(args.link):
        os.remove(args.link)
    os.symlink(os.ttyname(slave), args.link)
    slaves = {int(a) for a in args.addresses.split(",")}
    print(f"{args.link} -> {os.ttyname(slave)}, {'ASCII' if args.ascii else 'RTU'}, slaves {sorted(slaves)}", flush=True)
    try:
        # The slave end stays open here so that the line survives the program closing its port
        serve(master, slaves, load_register_map(), args.ascii)
    finally:
        os.remove(args.link)


if __name__ == "__main__":
    main()
