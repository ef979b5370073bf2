#!/usr/bin/env python3
"""Stand-in for a GSM modem on serial port COM1 (no modem is on these machines).

Usage: python3 stubs/modem.py [link path, default ./COM1] [inbox file]

It opens a pseudo-terminal, links the path given to its slave end and answers the AT commands
that Comm-CF sends, as ../shared/modem-protocol.md describes: at+cmgf=0, at+cmgs with an
SMS-SUBMIT PDU (3GPP TS 23.040, GSM 7-bit text per TS 23.038), at+cmgr=<i> from the inbox file
(one message a line: sender's number, a tab, the text) and +++. Sent messages are printed.
"""
import os
import pty
import sys
import tty

# TS 23.038 default alphabet, basic character set; septets 0x1B (escape) and 0x0D (CR) included.
GSM = ("@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\x1bÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?"
       "¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà")


def pack(text):
    """Packs text into septets; returns the octets as upper-case hex."""
    septets = [GSM.index(c) for c in text]
    if len(septets) % 8 == 7:
        septets.append(GSM.index("\r"))
    bits = sum(s << (7 * i) for i, s in enumerate(septets))
    return bits.to_bytes((7 * len(septets) + 7) // 8, "little").hex().upper()


def unpack(octets, count):
    bits = int.from_bytes(octets, "little")
    return "".join(GSM[(bits >> (7 * i)) & 0x7F] for i in range(count))


def decode_submit(pdu):
    """Decodes an SMS-SUBMIT PDU; returns (number, text). Raises ValueError if it does not decode."""
    data = bytes.fromhex(pdu)
    pos = 1 + data[0]                      # SMSC length octet and address
    first = data[pos]
    digits = data[pos + 2]                 # after the message reference
    pos += 4                               # first octet, MR, digit count, type of address
    address = data[pos:pos + (digits + 1) // 2].hex()
    number = "".join(a[1] + a[0] for a in zip(address[::2], address[1::2]))[:digits]
    if len(number) < digits or not number.isdigit():
        raise ValueError("bad address")
    pos += (digits + 1) // 2
    if data[pos + 1] != 0:                 # PID, then DCS: only the default alphabet
        raise ValueError("not GSM 7-bit")
    pos += 2 + {0: 0, 2: 1}.get((first >> 3) & 3, 7)   # validity period, if any
    length = data[pos]
    octets = data[pos + 1:]
    if len(octets) < (7 * length + 7) // 8:
        raise ValueError("user data too short")
    return number, unpack(octets, length)


def main():
    link = sys.argv[1] if len(sys.argv) > 1 else "COM1"
    inbox = []
    if len(sys.argv) > 2:
        with open(sys.argv[2], encoding="utf-8") as f:
            inbox = [line.rstrip("\r\n").split("\t", 1) for line in f if line.strip()]
    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    buffer = b""
    ref = 0
    pdu_mode = False
    while True:
        buffer += os.read(master, 1024)
        while True:
            end = b"\x1a" if pdu_mode else b"\r\n"
            if end not in buffer:
                break
            line, buffer = buffer.split(end, 1)
            command = line.decode("latin-1").strip().lower()
            if pdu_mode:
                pdu_mode = False
                try:
                    number, text = decode_submit(command)
                except (ValueError, IndexError):
                    answer = "\r\n+CMS ERROR: 304\r\n"
                else:
                    ref += 1
                    print("sent to %s: %s" % (number, text), flush=True)
                    answer = "\r\n+CMGS: %d\r\n\r\nOK\r\n" % ref
            elif not command:
                continue
            elif command.startswith("at+cmgs="):
                pdu_mode = True
                answer = "\r\n> "
            elif command.startswith("at+cmgr="):
                slot = command[8:]
                answer = "\r\nOK\r\n"
                if slot.isdigit() and 1 <= int(slot) <= len(inbox):
                    number, text = inbox[int(slot) - 1]
                    data = pack(text)
                    body = "00%02X%s%s" % (len(data) // 2, "0" * 10, data)
                    answer = "\r\n+CMGR,%s,%02X91%s,%d,%s\r\n\r\nOK\r\n" % (
                        slot, len(number), number, len(body) // 2, body)
            elif command in ("at+cmgf=0", "+++"):
                answer = "\r\nOK\r\n"
            else:
                answer = "\r\nERROR\r\n"
            os.write(master, answer.encode("latin-1"))


if __name__ == "__main__":
    main()
