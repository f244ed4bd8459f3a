#!/usr/bin/env python3
"""Stand-in for ViWo, the virtual-world program that shows the pointer and the crosshair.

Listens on the ViWo address of settings.ini, prints every message it receives and answers
"/Pointer/GetOrientation" with "/Pointer/Orientation azimuth elevation". The operator sets the
pointer's orientation by typing "azimuth elevation".
Usage: python3 stubs/viwo.py [settings.ini]"""
import configparser, socket, sys, threading

settings = configparser.ConfigParser(delimiters=("=",))
settings.read(sys.argv[1] if len(sys.argv) > 1 else "src/settings.ini")
orientation = ["0", "0"]
sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
sock.bind((settings["ViWo"]["Address"], int(settings["ViWo"]["Port"])))


def serve():
    while True:
        data, peer = sock.recvfrom(1024)
        message = data.decode("ascii", "replace")
        print("ViWo got:", message, flush=True)
        if message.strip() == "/Pointer/GetOrientation":
            sock.sendto(("/Pointer/Orientation %s %s" % tuple(orientation)).encode("ascii"), peer)


threading.Thread(target=serve, daemon=True).start()
print("ViWo stand-in on %s:%s; type 'azimuth elevation' to turn the pointer" % sock.getsockname(), flush=True)
for line in sys.stdin:
    if len(line.split()) == 2:
        orientation = line.split()
        print("pointer at azimuth %s, elevation %s" % tuple(orientation), flush=True)
threading.Event().wait()
