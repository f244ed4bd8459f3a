#!/usr/bin/env python3
"""Stand-in for the head and pointer tracker device.

Listens on the tracker address of settings.ini and answers each request "number sensor" with
"number sensor azimuth elevation". The operator sets the angles of the sensors by typing
"azimuth elevation".
Usage: python3 stubs/tracker.py [settings.ini]"""
import configparser, socket, sys, threading

settings = configparser.ConfigParser(delimiters=("=",))
settings.read(sys.argv[1] if len(sys.argv) > 1 else "src/settings.ini")
angles = ["0", "0"]
sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
sock.bind((settings["Tracker"]["Address"], int(settings["Tracker"]["Port"])))


def serve():
    while True:
        data, peer = sock.recvfrom(1024)
        request = data.decode("ascii", "replace").split()
        if len(request) == 2:
            sock.sendto(" ".join(request + angles).encode("ascii"), peer)


threading.Thread(target=serve, daemon=True).start()
print("tracker stand-in on %s:%s; type 'azimuth elevation' to turn the sensors" % sock.getsockname(), flush=True)
for line in sys.stdin:
    if len(line.split()) == 2:
        angles = line.split()
        print("sensors at azimuth %s, elevation %s" % tuple(angles), flush=True)
threading.Event().wait()
