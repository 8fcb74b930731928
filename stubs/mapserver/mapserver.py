#!/usr/bin/env python3
"""Stand-in for the web map servers the program talks to: the XYZ/TMS tile servers named in
NetMap/WebMapDefs.xml (+ the layered tiles of NetMap/NetMapInfos.csv) and the WMS servers of
RemoteMaps.ini. Every answer is computed from the request; nothing is stored.

Usage: python3 mapserver.py [PORT] [-v]      (binds 127.0.0.1, PORT defaults to 8765; -v logs requests)

  /tiles/{z}/{x}/{y}.png        XYZ tile: background colour from z/x/y (below), a 1px dark frame,
                                graticule lines at round degrees taken from the tile's own extent,
                                and the label "z/x/y" in a box at the top left.
  /tms/{z}/{x}/{y}.png          the same picture addressed TMS-style (y counted from the south).
  /layer/{name}/{z}/{x}/{y}.png one WMS layer (relief, graticule, places) drawn into the tile, RGBA.
  Zooms outside 0..MAXZOOM (18, as WebMapDefs.xml names), or x/y outside 0..2^z-1: 404.
  Tile background (also at pixel (5,5), inside the label box):
      r = 128 + (x*37) % 128, g = 128 + (y*37) % 128, b = 128 + (z*23) % 128   (x, y in XYZ order)

  /wms?service=WMS&request=GetCapabilities[&version=1.1.1]   1.3.0 unless 1.1.1 is asked for.
  /wms?...&request=GetMap&version=&layers=&styles=&srs|crs=&bbox=&width=&height=&format=[&transparent=true]
      EPSG:4326 / EPSG:4612 (and CRS:84 in 1.3.0); bbox is lon,lat order in 1.1.1 and lat,lon order
      in 1.3.0 for the EPSG codes. Layers are drawn in the order given:
        relief    1-degree cells inside its extent, cell (i,j) = (floor lon, floor lat) coloured
                  (100 + (i*37) % 156, 100 + (j*53) % 156, 200); style "gray" averages the three.
        graticule 1px lines at multiples of a 1/2/5*10^k step (about 6 over the larger span);
                  style "default" black, "red" red.
        places    7x7 blue squares at a few Japanese cities.
      Formats image/png (RGBA; transparent background when transparent=true, else white) and image/bmp
      (always opaque).
      Errors answer a ServiceExceptionReport (application/vnd.ogc.se_xml).
"""
import math
import struct
import sys
import zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs
from xml.sax.saxutils import escape

MAXZOOM = 18
VERBOSE = False

# name, title, extent (minlon, minlat, maxlon, maxlat), styles; the base first: the program asks
# for its checked layers in this order, and GetMap draws the first listed at the bottom.
LAYERS = [
    ("relief", "Relief cells", (122.0, 24.0, 146.0, 46.0), ["default", "gray"]),
    ("graticule", "Graticule", (120.0, 20.0, 155.0, 50.0), ["default", "red"]),
    ("places", "Places", (127.0, 26.0, 146.0, 44.0), ["default"]),
]
PLACES = [(139.767, 35.681), (135.502, 34.694), (141.354, 43.062), (130.402, 33.590),
          (127.681, 26.212), (140.872, 38.268)]
CRS_LIST = ["EPSG:4612", "EPSG:4326"]
FORMATS = ["image/png", "image/bmp"]

FONT = {"0": "111101101101111", "1": "010110010010111", "2": "111001111100111",
        "3": "111001111001111", "4": "101101111001001", "5": "111100111001111",
        "6": "111100111101111", "7": "111001001001001", "8": "111101111101111",
        "9": "111101111001111", "/": "001001010100100"}


class WmsError(Exception):
    def __init__(self, code, text):
        Exception.__init__(self, text)
        self.code = code


# ---------- raster ----------
class Canvas:
    def __init__(self, w, h, rgba):
        self.w, self.h = w, h
        self.buf = bytearray(bytes(rgba) * (w * h))

    def put(self, x, y, rgba):
        if 0 <= x < self.w and 0 <= y < self.h:
            i = (y * self.w + x) * 4
            self.buf[i:i + 4] = bytes(rgba)

    def rect(self, x0, y0, x1, y1, rgba):
        x0, x1 = max(0, x0), min(self.w, x1)
        if x0 >= x1:
            return
        row = bytes(rgba) * (x1 - x0)
        for y in range(max(0, y0), min(self.h, y1)):
            i = (y * self.w + x0) * 4
            self.buf[i:i + len(row)] = row

    def text(self, x, y, s, scale, rgba):
        for ch in s:
            bits = FONT.get(ch, "0" * 15)
            for k, b in enumerate(bits):
                if b == "1":
                    cx, cy = x + (k % 3) * scale, y + (k // 3) * scale
                    self.rect(cx, cy, cx + scale, cy + scale, rgba)
            x += 4 * scale

    def png(self):
        stride = self.w * 4
        raw = b"".join(b"\x00" + bytes(self.buf[y * stride:(y + 1) * stride]) for y in range(self.h))

        def chunk(tag, data):
            return struct.pack(">I", len(data)) + tag + data + struct.pack(">I", zlib.crc32(tag + data) & 0xffffffff)
        return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", self.w, self.h, 8, 6, 0, 0, 0))
                + chunk(b"IDAT", zlib.compress(raw, 6)) + chunk(b"IEND", b""))

    def bmp(self):
        """24-bit, bottom-up, BGR; the alpha is dropped (a BMP is drawn opaque)."""
        pad = b"\x00" * ((4 - self.w * 3 % 4) % 4)
        rows = []
        for y in range(self.h - 1, -1, -1):
            src = self.buf[y * self.w * 4:(y + 1) * self.w * 4]
            row = bytearray(self.w * 3)
            row[0::3], row[1::3], row[2::3] = src[2::4], src[1::4], src[0::4]
            rows.append(bytes(row) + pad)
        data = b"".join(rows)
        return (b"BM" + struct.pack("<IHHI", 54 + len(data), 0, 0, 54)
                + struct.pack("<IiiHHIIiiII", 40, self.w, self.h, 1, 24, 0, len(data), 2835, 2835, 0, 0) + data)


def nice_step(span):
    """Largest 1/2/5*10^k not above span."""
    k = 10.0 ** math.floor(math.log10(span))
    for m in (5, 2, 1):
        if m * k <= span:
            return m * k
    return k


class View:
    """Maps pixels to lon/lat: plate carree for WMS, Web Mercator for tiles."""
    def __init__(self, w, h, lon0, lat0, lon1, lat1, merc=None):
        self.w, self.h = w, h
        self.lon0, self.lat0, self.lon1, self.lat1 = lon0, lat0, lon1, lat1
        self.merc = merc   # (z, x, y) of the tile

    def lon_at(self, px):
        return self.lon0 + (self.lon1 - self.lon0) * px / self.w

    def lat_at(self, py):
        if self.merc:
            z, _, ty = self.merc
            return math.degrees(math.atan(math.sinh(math.pi * (1 - 2 * (ty + py / 256.0) / 2 ** z))))
        return self.lat1 - (self.lat1 - self.lat0) * py / self.h

    def col(self, lon):
        return int(math.floor((lon - self.lon0) / (self.lon1 - self.lon0) * self.w + 0.5))

    def row(self, lat):
        if self.merc:
            z, _, ty = self.merc
            r = math.radians(lat)
            t = (1 - math.log(math.tan(r) + 1 / math.cos(r)) / math.pi) / 2 * 2 ** z
            return int(math.floor((t - ty) * 256 + 0.5))
        return int(math.floor((self.lat1 - lat) / (self.lat1 - self.lat0) * self.h + 0.5))


def draw_relief(cv, v, style, ext):
    cols = [px for px in range(v.w) if ext[0] <= v.lon_at(px + 0.5) < ext[2]]
    if not cols:
        return
    c0, c1 = cols[0], cols[-1] + 1
    cells = {}
    for py in range(v.h):
        lat = v.lat_at(py + 0.5)
        if not ext[1] <= lat < ext[3]:
            continue
        j = math.floor(lat)
        if j not in cells:
            row = bytearray()
            for px in range(c0, c1):
                r, g, b = 100 + (math.floor(v.lon_at(px + 0.5)) * 37) % 156, 100 + (j * 53) % 156, 200
                if style == "gray":
                    r = g = b = (r + g + b) // 3
                row += bytes((r, g, b, 255))
            cells[j] = bytes(row)
        i = (py * v.w + c0) * 4
        cv.buf[i:i + len(cells[j])] = cells[j]


def draw_graticule(cv, v, step, rgba):
    lat_lo, lat_hi = v.lat_at(v.h), v.lat_at(0)
    for k in range(math.ceil(v.lon0 / step - 1e-9), math.floor(v.lon1 / step + 1e-9) + 1):
        c = v.col(k * step)
        cv.rect(c, 0, c + 1, v.h, rgba)
    for k in range(math.ceil(lat_lo / step - 1e-9), math.floor(lat_hi / step + 1e-9) + 1):
        if abs(k * step) < 89.9:
            r = v.row(k * step)
            cv.rect(0, r, v.w, r + 1, rgba)


def draw_layer(cv, v, name, style, step):
    ext = [l[2] for l in LAYERS if l[0] == name][0]
    if name == "relief":
        draw_relief(cv, v, style, ext)
    elif name == "graticule":
        draw_graticule(cv, v, step, (220, 0, 0, 255) if style == "red" else (0, 0, 0, 255))
    else:
        for lon, lat in PLACES:
            c, r = v.col(lon), v.row(lat)
            cv.rect(c - 3, r - 3, c + 4, r + 4, (0, 0, 255, 255))


# ---------- tiles ----------
def tile_view(z, x, y):
    n = 2 ** z
    return View(256, 256, x / n * 360 - 180, None, (x + 1) / n * 360 - 180, None, merc=(z, x, y))


def tile_png(z, x, y, label):
    bg = (128 + (x * 37) % 128, 128 + (y * 37) % 128, 128 + (z * 23) % 128, 255)
    cv = Canvas(256, 256, bg)
    v = tile_view(z, x, y)
    draw_graticule(cv, v, nice_step((v.lon1 - v.lon0) / 2), (90, 0, 0, 255))
    for e in ((0, 0, 256, 1), (0, 255, 256, 256), (0, 0, 1, 256), (255, 0, 256, 256)):
        cv.rect(*e, rgba=(60, 60, 60, 255))
    cv.rect(4, 4, 8 + 8 * len(label), 18, bg)   # label box keeps (5,5) at the background colour
    cv.text(6, 6, label, 2, (0, 0, 0, 255))
    return cv.png()


def layer_png(name, z, x, y):
    cv = Canvas(256, 256, (0, 0, 0, 0))
    v = tile_view(z, x, y)
    draw_layer(cv, v, name, "default", nice_step((v.lon1 - v.lon0) / 2))
    return cv.png()


# ---------- WMS ----------
def capabilities(version, base):
    v13 = version == "1.3.0"
    key = "CRS" if v13 else "SRS"
    href = '<OnlineResource xmlns:xlink="http://www.w3.org/1999/xlink" xlink:type="simple" xlink:href="%s"/>' % escape(base)
    dcp = "<DCPType><HTTP><Get>%s</Get></HTTP></DCPType>" % href

    def bboxes(e):
        s = []
        if v13:
            s.append("<EX_GeographicBoundingBox><westBoundLongitude>%g</westBoundLongitude><eastBoundLongitude>%g"
                     "</eastBoundLongitude><southBoundLatitude>%g</southBoundLatitude><northBoundLatitude>%g"
                     "</northBoundLatitude></EX_GeographicBoundingBox>" % (e[0], e[2], e[1], e[3]))
            s.append('<BoundingBox CRS="CRS:84" minx="%g" miny="%g" maxx="%g" maxy="%g"/>' % e)
            for c in CRS_LIST:   # EPSG geographic codes: latitude first in 1.3.0
                s.append('<BoundingBox CRS="%s" minx="%g" miny="%g" maxx="%g" maxy="%g"/>' % (c, e[1], e[0], e[3], e[2]))
        else:
            s.append('<LatLonBoundingBox minx="%g" miny="%g" maxx="%g" maxy="%g"/>' % e)
            for c in CRS_LIST:
                s.append('<BoundingBox SRS="%s" minx="%g" miny="%g" maxx="%g" maxy="%g"/>' % ((c,) + e))
        return "".join(s)

    allext = tuple(f(l[2][i] for l in LAYERS) for i, f in enumerate((min, min, max, max)))
    layers = "".join(
        '<Layer queryable="0"><Name>%s</Name><Title>%s</Title>%s%s</Layer>' % (
            n, t, bboxes(e), "".join("<Style><Name>%s</Name><Title>%s</Title></Style>" % (s, s) for s in st))
        for n, t, e, st in LAYERS)
    crs = "".join("<%s>%s</%s>" % (key, c, key) for c in CRS_LIST + (["CRS:84"] if v13 else []))
    fmts = "".join("<Format>%s</Format>" % f for f in FORMATS)
    xml_fmt = "text/xml" if v13 else "application/vnd.ogc.wms_xml"
    exc = "<Format>XML</Format>" if v13 else "<Format>application/vnd.ogc.se_xml</Format>"
    root = ('WMS_Capabilities version="1.3.0" xmlns="http://www.opengis.net/wms" '
            'xmlns:xlink="http://www.w3.org/1999/xlink"') if v13 else 'WMT_MS_Capabilities version="1.1.1"'
    return ('<?xml version="1.0" encoding="UTF-8"?>\n<%s>'
            "<Service><Name>%s</Name><Title>Local map server stand-in</Title>%s</Service>"
            "<Capability><Request>"
            "<GetCapabilities><Format>%s</Format>%s</GetCapabilities>"
            "<GetMap>%s%s</GetMap>"
            "</Request><Exception>%s</Exception>"
            "<Layer><Title>Stand-in layers</Title>%s%s%s</Layer>"
            "</Capability></%s>") % (root, "WMS" if v13 else "OGC:WMS", href, xml_fmt, dcp, fmts, dcp, exc,
                                     crs, bboxes(allext), layers, root.split()[0])


def get_map(q):
    def need(k):
        if not q.get(k):
            raise WmsError("MissingParameterValue", "missing parameter " + k.upper())
        return q[k]
    version = q.get("version") or "1.3.0"
    v13 = version == "1.3.0"
    crs = need("crs" if v13 else "srs")
    if crs not in CRS_LIST + (["CRS:84"] if v13 else []):
        raise WmsError("InvalidCRS" if v13 else "InvalidSRS", "unsupported coordinate system " + crs)
    fmt = need("format")
    if fmt not in FORMATS:
        raise WmsError("InvalidFormat", "unsupported format " + fmt)
    try:
        w, h = int(need("width")), int(need("height"))
        b = [float(s) for s in need("bbox").split(",")]
    except ValueError:
        raise WmsError("InvalidParameterValue", "bad WIDTH, HEIGHT or BBOX")
    if len(b) != 4 or not (0 < w <= 4096 and 0 < h <= 4096):
        raise WmsError("InvalidParameterValue", "bad WIDTH, HEIGHT or BBOX")
    if v13 and crs != "CRS:84":
        b = [b[1], b[0], b[3], b[2]]   # lat,lon -> lon,lat
    if b[0] >= b[2] or b[1] >= b[3] or b[1] < -90 or b[3] > 90:
        raise WmsError("InvalidParameterValue", "bad BBOX %s" % q["bbox"])
    names = need("layers").split(",")
    styles = (q.get("styles") or "").split(",")
    transparent = (q.get("transparent") or "").lower() == "true" and fmt == "image/png"
    cv = Canvas(w, h, (255, 255, 255, 0 if transparent else 255))
    v = View(w, h, b[0], b[1], b[2], b[3])
    step = nice_step(max(b[2] - b[0], b[3] - b[1]) / 6)
    for i, n in enumerate(names):
        layer = [l for l in LAYERS if l[0] == n]
        if not layer:
            raise WmsError("LayerNotDefined", "no layer " + n)
        st = styles[i] if i < len(styles) and styles[i] else "default"
        if st not in layer[0][3]:
            raise WmsError("StyleNotDefined", "no style %s for layer %s" % (st, n))
        draw_layer(cv, v, n, st, step)
    if fmt == "image/bmp":
        return fmt, cv.bmp()
    return fmt, cv.png()


class Handler(BaseHTTPRequestHandler):
    def send(self, code, ctype, body):
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        url = urlsplit(self.path)
        parts = url.path.strip("/").split("/")
        try:
            if parts[0] in ("tiles", "tms", "layer") and parts[-1].endswith(".png"):
                name = parts[1] if parts[0] == "layer" else None
                z, x, y = (int(s) for s in parts[-3:-1] + [parts[-1][:-4]])
                n = 2 ** z if 0 <= z <= MAXZOOM else 0
                if not (0 <= x < n and 0 <= y < n) or len(parts) != (5 if name else 4) \
                        or (name and name not in [l[0] for l in LAYERS]):
                    return self.send(404, "text/plain", b"no such tile\n")
                label = "%d/%d/%d" % (z, x, y)
                if parts[0] == "tms":
                    y = n - 1 - y
                body = layer_png(name, z, x, y) if name else tile_png(z, x, y, label)
                return self.send(200, "image/png", body)
            if parts[0] == "wms":
                q = {k.lower(): v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
                req = (q.get("request") or "").lower()
                if req == "getcapabilities":
                    version = "1.1.1" if q.get("version") == "1.1.1" else "1.3.0"
                    base = "http://%s/wms?" % self.headers.get("Host", "127.0.0.1:%d" % self.server.server_port)
                    body = capabilities(version, base).encode("utf-8")
                    return self.send(200, "text/xml" if version == "1.3.0" else "application/vnd.ogc.wms_xml", body)
                if req == "getmap":
                    return self.send(200, *get_map(q))
                raise WmsError("OperationNotSupported", "unknown REQUEST " + (q.get("request") or ""))
            if parts == [""]:
                body = ("<html><body><p>Local map server stand-in.</p><ul>"
                        "<li>tiles: /tiles/{z}/{x}/{y}.png, /tms/{z}/{x}/{y}.png, /layer/{%s}/{z}/{x}/{y}.png (z &lt;= %d)</li>"
                        '<li>WMS: <a href="/wms?service=WMS&amp;request=GetCapabilities">/wms</a></li></ul></body></html>'
                        % ("|".join(l[0] for l in LAYERS), MAXZOOM))
                return self.send(200, "text/html", body.encode("utf-8"))
            return self.send(404, "text/plain", b"not found\n")
        except WmsError as e:
            body = ('<?xml version="1.0" encoding="UTF-8"?>\n<ServiceExceptionReport version="%s">'
                    '<ServiceException code="%s">%s</ServiceException></ServiceExceptionReport>'
                    % (escape(q.get("version") or "1.3.0"), e.code, escape(str(e)))).encode("utf-8")
            return self.send(200, "application/vnd.ogc.se_xml", body)
        except ValueError:
            return self.send(404, "text/plain", b"bad tile address\n")

    def log_message(self, fmt, *args):
        if VERBOSE:
            BaseHTTPRequestHandler.log_message(self, fmt, *args)


def main():
    global VERBOSE
    args = [a for a in sys.argv[1:] if a != "-v"]
    VERBOSE = "-v" in sys.argv[1:]
    port = int(args[0]) if args else 8765
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    server.daemon_threads = True
    print("map server stand-in on http://127.0.0.1:%d/" % port, flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
