#!/usr/bin/env python3
# Stand-in for a PAT tester on a serial port: plays the tester's side of one download on one end of a
# pseudo-terminal pair (made by socat) whose other end COMReader opens as its port.
#
#   tester.py PTY PROTOCOL DOWNLOAD
#
# DOWNLOAD is the recorded download, the bytes the reader must end up with. PROTOCOL:
#   raw    Seaward Europa Plus family, Supernova XE, KewTech KT74/75/77: sends the download at once (SEND pressed).
#   pat4   Megger PAT4: waits for "S", then answers each "\r" with the download's next line ("~" is the last).
#   prime  Seaward PrimeTest 300/350: sends the STX..ETX records one at a time, each after the ACK
#          (STX ACK record-number ETX) of the one before.
#   metrel Metrel DeltaPAT/GammaPAT: the download is the tester's answers, each a record ending "SER\r": answers
#          "MWH" with the first (its "I" header), "MNU" with the second and "MR1;n" with the (n+2)-th, a result
#          (past the last one: "SER\r").
# Prints "ready" once the port is open, then keeps it open until its standard input closes.
import os
import re
import sys
import termios
import threading
import tty


def read_until(fd, done):
    data = b""
    while not done(data):
        byte = os.read(fd, 1)
        if not byte:
            raise EOFError("port closed")
        data += byte
    return data


def read_line(fd, end):
    return read_until(fd, lambda data: data.endswith(end))


def play(fd, protocol, download):
    if protocol == "raw":
        os.write(fd, download)
    elif protocol == "pat4":
        read_line(fd, b"S")
        for line in re.findall(rb"[^\n]*\n|[^\n]+$", download):
            read_line(fd, b"\r")
            os.write(fd, line)
    elif protocol == "prime":
        for record in re.findall(rb"[^\x03]*\x03", download):
            os.write(fd, record)
            ack = read_until(fd, lambda data: len(data) == 4)
            if ack != bytes([0x02, 0x06, record.lstrip(b"\x02")[0], 0x03]):
                raise ValueError("wrong ACK %r" % ack)
    elif protocol == "metrel":
        header, menu, *results = re.findall(rb".*?SER\r", download, re.S)
        answer = b""
        while answer != b"SER\r":
            command = read_line(fd, b"\r\n")[:-2]
            if command == b"MWH":
                answer = header
            elif command == b"MNU":
                answer = menu
            else:
                number = int(command.split(b";")[1])
                answer = results[number - 1] if number <= len(results) else b"SER\r"
            os.write(fd, answer)
    else:
        raise ValueError("unknown protocol " + protocol)


def main():
    path, protocol, download_path = sys.argv[1:4]
    with open(download_path, "rb") as f:
        download = f.read()
    fd = os.open(path, os.O_RDWR | os.O_NOCTTY)
    tty.setraw(fd, termios.TCSANOW)
    threading.Thread(target=play, args=(fd, protocol, download), daemon=True).start()
    print("ready", flush=True)
    sys.stdin.read()


if __name__ == "__main__":
    main()
