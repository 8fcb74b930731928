#!/usr/bin/env python3
"""Stand-in for a GPS receiver on a serial port (NMEA 0183 over RS-232/USB), the device the GPS plug-in
(005_GrmMobile, class GPS) opens by the port name in its GpsComPortName setting.

socat (Debian package socat) makes a pair of linked ptys: DEV, the port the program opens, and a peer in a
temp folder, which this script writes to. Each interval (default 1 s) it writes one burst, all computed:

  $GPRMC  UTC time (hhmmss.sss), status A/V, position, speed over ground [knots], track [deg], date ddmmyy, mode
  $GPGGA  UTC time, position, fix quality (1 GPS fix, 0 none), satellites used, HDOP, altitude [m]
  $GPGSV  satellites above the horizon, 4 per sentence: PRN, elevation, azimuth, SNR
  $GPGSA  mode 3 (3D) / 2 / 1 (no fix), PRNs used (up to 12), PDOP, HDOP, VDOP
  each ending in *XX, the XOR of the characters between '$' and '*', then CR LF.

Position: starts at --lat/--lon (degrees) at the first burst and moves --speed km/h along --heading (degrees
from north, a rhumb line) at each interval, so a track forms. Satellites: 24 in circular orbits (6 planes,
inclination 55 deg, radius 26560 km, period 11 h 58 min, like the GPS constellation), placed from the
current UTC time; elevation/azimuth are seen from the current position, SNR grows with elevation, those at
10 deg or more are used, and the DOPs are computed from their geometry. Fewer than 4 used: no fix (empty
position fields), as a receiver reports it.

Data the program does not read is dropped at the next burst (the port's input queue is flushed), as a serial
line drops bytes no one takes, so opening the port never yields a backlog of old fixes.

Usage: python3 nmeagps.py [--dev /dev/ttyUSB0] [--lat 35.681] [--lon 139.767] [--alt 40] [--speed 4]
                          [--heading 45] [--interval 1] [-v]
  --dev defaults to /dev/ttyUSB0 when /dev is writable (root), else /tmp/ttyGPS0. The port scan of the GPS
  settings dialog lists only /dev/tty* names (Mono's SerialPort.GetPortNames) and the dialog picks only from
  that list (the saved GpsComPortName preselects its entry), so use a /dev/ttyUSB<n> name for the program;
  any path works for GPS.SetConnection called directly. -v prints each burst.
  Prints "GPS on DEV (/dev/pts/N)" once the port is there; runs until stopped (SIGTERM/SIGINT), then stops
  socat and removes DEV.
  Mono's SerialPort.Open throws on a pty (it has no modem lines): run the program with ptymodem.c's library
  preloaded, LD_PRELOAD=<path>/libptymodem.so (see ptymodem.c).
"""
import argparse
import math
import os
import signal
import subprocess
import sys
import tempfile
import termios
import time
from datetime import datetime, timezone

EARTH_R = 6371000.0             # spherical Earth [m]
ORBIT_R = 26560000.0            # GPS orbit radius [m]
ORBIT_T = 43082.0               # orbital period [s] (half a sidereal day)
EARTH_W = 7.2921151467e-5       # Earth rotation [rad/s]
INCL = math.radians(55.0)
MASK = 10.0                     # elevation mask [deg]: satellites used for the fix


def checksum(body):
    c = 0
    for ch in body:
        c ^= ord(ch)
    return "$%s*%02X\r\n" % (body, c)


def ecef(lat, lon, r):
    la, lo = math.radians(lat), math.radians(lon)
    return (r * math.cos(la) * math.cos(lo), r * math.cos(la) * math.sin(lo), r * math.sin(la))


def satellites(t, lat, lon, alt):
    """[(prn, elevation, azimuth)] of the satellites above the horizon at unix time t, seen from lat/lon/alt."""
    ox, oy, oz = ecef(lat, lon, EARTH_R + alt)
    la, lo = math.radians(lat), math.radians(lon)
    theta = EARTH_W * t
    out = []
    for p in range(6):
        raan = math.radians(60.0 * p)
        for s in range(4):
            u = math.radians(90.0 * s + 15.0 * p) + 2 * math.pi * t / ORBIT_T
            # orbit plane -> inertial (inclination about x, node about z) -> Earth-fixed (Earth's rotation)
            x, y = ORBIT_R * math.cos(u), ORBIT_R * math.sin(u)
            y, z = y * math.cos(INCL), y * math.sin(INCL)
            x, y = x * math.cos(raan) - y * math.sin(raan), x * math.sin(raan) + y * math.cos(raan)
            x, y = x * math.cos(theta) + y * math.sin(theta), -x * math.sin(theta) + y * math.cos(theta)
            dx, dy, dz = x - ox, y - oy, z - oz
            e = -math.sin(lo) * dx + math.cos(lo) * dy
            n = -math.sin(la) * math.cos(lo) * dx - math.sin(la) * math.sin(lo) * dy + math.cos(la) * dz
            up = math.cos(la) * math.cos(lo) * dx + math.cos(la) * math.sin(lo) * dy + math.sin(la) * dz
            el = math.degrees(math.atan2(up, math.hypot(e, n)))
            if el >= 0:
                out.append((p * 4 + s + 1, el, math.degrees(math.atan2(e, n)) % 360.0))
    return sorted(out)


def dops(used):
    """(PDOP, HDOP, VDOP) from the unit vectors to the used satellites: Q = (G^T G)^-1."""
    g = []
    for _, el, az in used:
        e, a = math.radians(el), math.radians(az)
        g.append([math.cos(e) * math.sin(a), math.cos(e) * math.cos(a), math.sin(e), 1.0])
    m = [[sum(r[i] * r[j] for r in g) for j in range(4)] + [1.0 if i == j else 0.0 for j in range(4)]
         for i in range(4)]
    for c in range(4):                          # Gauss-Jordan with partial pivoting
        piv = max(range(c, 4), key=lambda r: abs(m[r][c]))
        m[c], m[piv] = m[piv], m[c]
        d = m[c][c]
        m[c] = [v / d for v in m[c]]
        for r in range(4):
            if r != c:
                f = m[r][c]
                m[r] = [v - f * w for v, w in zip(m[r], m[c])]
    q = [m[i][4 + i] for i in range(3)]
    return math.sqrt(q[0] + q[1] + q[2]), math.sqrt(q[0] + q[1]), math.sqrt(q[2])


def ddmm(value, width):
    minutes = round(abs(value) * 60.0, 4)
    d = int(minutes // 60)
    return "%0*d%07.4f" % (width, d, minutes - d * 60)


def burst(now, lat, lon, alt, speed_kmh, heading):
    sats = satellites(now.timestamp(), lat, lon, alt)
    used = sorted((s for s in sats if s[1] >= MASK), key=lambda s: -s[1])[:12]
    fix = len(used) >= 4
    hms = now.strftime("%H%M%S") + ".%03d" % (now.microsecond // 1000)
    if fix:
        pdop, hdop, vdop = dops(used)
        pos = "%s,%s,%s,%s" % (ddmm(lat, 2), "N" if lat >= 0 else "S", ddmm(lon, 3), "E" if lon >= 0 else "W")
    else:
        pdop = hdop = vdop = 99.99
        pos = ",,,"
    out = [checksum("GPRMC,%s,%s,%s,%.1f,%.1f,%s,,,%s" % (
        hms, "A" if fix else "V", pos, speed_kmh / 1.852, heading % 360.0, now.strftime("%d%m%y"),
        "A" if fix else "N"))]
    out.append(checksum("GPGGA,%s,%s,%d,%02d,%.1f,%s,M,0.0,M,," % (
        hms, pos, 1 if fix else 0, len(used), hdop, ("%.1f" % alt) if fix else "")))
    n = (len(sats) + 3) // 4
    for i in range(n):
        block = "".join(",%02d,%02d,%03d,%02d" % (prn, round(el), round(az) % 360,
                                                  round(25 + 25 * math.sin(math.radians(el))))
                        for prn, el, az in sats[4 * i:4 * i + 4])
        out.append(checksum("GPGSV,%d,%d,%02d%s" % (n, i + 1, len(sats), block)))
    ids = ["%02d" % s[0] for s in sorted(used)] + [""] * (12 - len(used))
    out.append(checksum("GPGSA,A,%d,%s,%.1f,%.1f,%.1f" % (
        3 if fix else (2 if len(used) == 3 else 1), ",".join(ids), pdop, hdop, vdop)))
    return "".join(out)


def move(lat, lon, dist, heading):
    """Rhumb-line step of dist metres along heading (degrees from north)."""
    h = math.radians(heading)
    lat2 = lat + math.degrees(dist * math.cos(h) / EARTH_R)
    lon2 = lon + math.degrees(dist * math.sin(h) / (EARTH_R * math.cos(math.radians((lat + lat2) / 2))))
    return lat2, (lon2 + 180.0) % 360.0 - 180.0


def main():
    ap = argparse.ArgumentParser(description="NMEA GPS receiver stand-in on a socat pty")
    ap.add_argument("--dev", default="/dev/ttyUSB0" if os.access("/dev", os.W_OK) else "/tmp/ttyGPS0")
    ap.add_argument("--lat", type=float, default=35.681)
    ap.add_argument("--lon", type=float, default=139.767)
    ap.add_argument("--alt", type=float, default=40.0)
    ap.add_argument("--speed", type=float, default=4.0, help="km/h")
    ap.add_argument("--heading", type=float, default=45.0, help="degrees from north")
    ap.add_argument("--interval", type=float, default=1.0, help="seconds between bursts")
    ap.add_argument("-v", action="store_true")
    a = ap.parse_args()

    if os.path.islink(a.dev):
        os.remove(a.dev)                        # left by an earlier run
    peer = os.path.join(tempfile.mkdtemp(prefix="nmeagps"), "peer")
    socat = subprocess.Popen(["socat", "pty,raw,echo=0,link=" + a.dev, "pty,raw,echo=0,link=" + peer])
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    try:
        for _ in range(100):
            if os.path.exists(a.dev) and os.path.exists(peer):
                break
            if socat.poll() is not None:
                sys.exit("socat ended (%s)" % socat.returncode)
            time.sleep(0.05)
        out = os.open(peer, os.O_RDWR | os.O_NOCTTY | os.O_NONBLOCK)
        port = os.open(a.dev, os.O_RDWR | os.O_NOCTTY | os.O_NONBLOCK)     # held only to flush its queue
        print("GPS on %s (%s)" % (a.dev, os.path.realpath(a.dev)), flush=True)
        lat, lon = a.lat, a.lon
        start = time.monotonic()
        k = 0
        while socat.poll() is None:
            text = burst(datetime.now(timezone.utc), lat, lon, a.alt, a.speed, a.heading)
            termios.tcflush(port, termios.TCIFLUSH)
            try:
                os.write(out, text.encode("ascii"))
            except BlockingIOError:
                pass
            if a.v:
                sys.stdout.write(text.replace("\r", ""))
                sys.stdout.flush()
            lat, lon = move(lat, lon, a.speed / 3.6 * a.interval, a.heading)
            k += 1
            time.sleep(max(0.0, start + k * a.interval - time.monotonic()))
    except KeyboardInterrupt:
        pass
    finally:
        if socat.poll() is None:
            socat.terminate()
            socat.wait()
        for f in (a.dev, peer):
            if os.path.islink(f):
                os.remove(f)
        os.rmdir(os.path.dirname(peer))


if __name__ == "__main__":
    main()
