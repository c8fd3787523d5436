#!/usr/bin/env python3
"""Writes the game's binary level data into Privates/Content/:

  TileDefs.zcd                       the ground and walls of each tile model
                                     (format: comment at the top of IxvaZa/src/Map/LevelSchemes.cs)
  levels/Untitled Map.zcl ... 5.zcl  the five levels (format: IxvaZa.Map.Manager.Load)

Both are .NET BinaryWriter data: little-endian ints and floats, bools as one byte, strings as a
7-bit-encoded length and UTF-8 bytes. Coordinates below are world units with Y up; the map file
keeps Y pointing down, so every Y is negated as it is written.

Run from anywhere: python3 tools/make_content.py
"""
import os
import struct

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
CONTENT = os.path.join(ROOT, "Privates", "Content")

TILE = 40.0  # width of every floor tile

# TriggerType.Entry, TriggerCount.Once, TriggerCommand.Run (IxvaZa/src/ObdaDex/Map/TriggerEnums.cs)
ENTRY, ONCE, RUN = 0, 0, 0


def string(text):
    data = text.encode("utf-8")
    out = bytearray()
    n = len(data)
    while n >= 0x80:
        out.append((n & 0x7F) | 0x80)
        n >>= 7
    out.append(n)
    return bytes(out) + data


def i32(v):
    return struct.pack("<i", v)


def f32(*vs):
    return b"".join(struct.pack("<f", v) for v in vs)


def boolean(v):
    return b"\x01" if v else b"\x00"


# Tile models and their collision, relative to the tile's position. Grounds run left to right;
# a wall stops what comes at it from its left side, seen from its first end.
TILES = [
    ("Tiles\\Block", [[(-20, 0), (20, 0)]], []),
    ("Tiles\\SlopeUp", [[(-20, -10), (20, 10)]], []),
    ("Tiles\\SlopeDown", [[(-20, 10), (20, -10)]], []),
    # End walls, 40 high from the tile's position: the left one stops walkers going left, the
    # right one walkers going right.
    ("Tiles\\WallLeft", [], [[(0, 40), (0, 0)]]),
    ("Tiles\\WallRight", [], [[(0, 0), (0, 40)]]),
]


def ground_bytes(points):
    out = string("") + i32(len(points) - 1)
    for (x0, y0), (x1, y1) in zip(points, points[1:]):
        out += f32(x0, y0, 0, x1, y1, 0)
    return out


def write_tiledefs(path):
    out = i32(len(TILES))
    for name, grounds, walls in TILES:
        out += string(name)
        out += i32(len(grounds)) + b"".join(ground_bytes(g) for g in grounds)
        out += i32(len(walls)) + b"".join(ground_bytes(w) for w in walls)
    with open(path, "wb") as f:
        f.write(out)


class Map:
    def __init__(self, light):
        self.light_level = light
        self.records = []

    def _add(self, tag, fields, x, y):
        # Every record ends with its id and its file position (x, -y).
        self.records.append(string(tag) + fields + i32(len(self.records)) + f32(x, -y))

    def tile(self, path, x, y):
        self._add("Tile", string(path) + f32(0, 1, 1, 1, 0, 1, 1) + boolean(True), x, y)

    def run(self, path, x, y, count):
        """Lays count floor tiles rightwards from the left end (x, y) of their ground; returns
        the right end."""
        rise = {"Tiles\\Block": 0, "Tiles\\SlopeUp": 20, "Tiles\\SlopeDown": -20}[path]
        for _ in range(count):
            self.tile(path, x + TILE / 2, y + rise / 2)
            x += TILE
            y += rise
        return x, y

    def light(self, x, y, radius, rgb):
        """A scene light 20 units in front of the floor. Every tile takes its brightest ones;
        a map without any breaks StaticInstance.Draw once the level adds its frame lights."""
        self.records.append(string("LightPoint") + string("Light") + f32(radius) + bytes(rgb)
                            + i32(len(self.records)) + f32(x, -y, 20))

    def start(self, x, y):
        self._add("StartPoint", b"", x, y)

    def trigger(self, script, x, bottom, width, height):
        """A box from x to x + width and from bottom to bottom + height; the captain entering
        it runs script."""
        fields = f32(width, height) + i32(ENTRY) + i32(ONCE) + i32(RUN) + string(script) + boolean(True)
        self._add("TriggerBox", fields, x, bottom + height)

    def spawn_box(self, name, x, bottom, width, height):
        """SpawnNode places its enemies from x to x + width and from bottom to bottom + height."""
        self._add("SpawnBox", f32(width, height) + string(name), x, bottom)

    def baddie(self, kind, x, y, data=""):
        self._add("BaddiePoint", string(kind) + string(data), x, y)

    def spline(self, name, points):
        fields = string(name) + f32(0) + boolean(False) + i32(len(points))
        for px, py in points:
            fields += f32(px, -py)
        self._add("Spline", fields, points[0][0], points[0][1])

    def camera(self, name, position, normal):
        # A camera point's id comes first and its name last.
        x, y, z = position
        self.records.append(string("CameraPoint") + i32(len(self.records)) + f32(x, -y, z) + f32(*normal) + string(name))

    def write(self, path):
        with open(path, "wb") as f:
            f.write(f32(self.light_level, 0) + i32(len(self.records)) + b"".join(self.records))


def level0():
    """The HPV's cell floor: a ledge past the herpes (at x 233.5), a long slope down, then the
    arena that CellFloor builds from x 1082.687 to 1171 at y -315.55."""
    m = Map(0.8)
    # The floor ends over the first cell's left side (the cell floor starts at x 1082.687), so
    # whoever walks off its end drops onto the cells.
    x, y = 1084.5 - 23 * TILE, -55.55
    m.tile("Tiles\\WallLeft", x, y)
    x, y = m.run("Tiles\\Block", x, y, 6)
    x, y = m.run("Tiles\\SlopeDown", x, y, 13)
    m.run("Tiles\\Block", x, y, 4)
    m.tile("Tiles\\WallRight", 1173, -345)
    for lx, ly in [(250, -40), (550, -120), (850, -270), (1120, -290)]:
        m.light(lx, ly, 200, (255, 200, 190))
    m.start(200, -53.55)
    m.trigger("Herpes_trigger", 205, -65, 10, 30)
    m.trigger("Slope_trigger", 600, -170, 10, 35)
    m.trigger("HPV_trigger", 1065, -325, 10, 30)
    m.baddie("Sperm", 500, -95)
    m.baddie("Sperm", 760, -220)
    m.baddie("Clammy", 980, -300)
    # The HPV sits at the liftoff's start and rises along it to the network's right node (1160),
    # then flies between that node and the left one (1140): every network spline starts where
    # another ends, on whole units. It fires where each spline ends, its infecting shot and its
    # sweep in turn, so the infecting shots all come at the left node and the sweeps at the right
    # one (until two cells are infected; then every shot is a sweep). Each spline swings past its
    # end node and comes back to it, so the HPV arrives facing right at the left node, where the
    # cells more than 20 units ahead, which its infecting shot needs, are the last two by the
    # arena's right end (x 1157 to 1174), where the captain is penned; and facing left at the
    # right node, whose sweep crosses the floor 23.5 below from x 1114 to 1155.
    m.spline("spline_hpv_liftoff", [(1160, -313), (1161, -302), (1160, -292)])
    m.spline("HPV_network_1", [(1160, -292), (1145, -284), (1128, -288), (1140, -292)])
    m.spline("HPV_network_2", [(1160, -292), (1146, -299), (1130, -297), (1140, -292)])
    m.spline("HPV_network_3", [(1140, -292), (1158, -284), (1172, -288), (1160, -292)])
    m.spline("HPV_network_4", [(1140, -292), (1156, -299), (1170, -297), (1160, -292)])
    return m


def level1():
    """A flat run with a step up, an ambush and the exit."""
    m = Map(1.0)
    m.tile("Tiles\\WallLeft", -20, 0)
    x, y = m.run("Tiles\\Block", -20, 0, 4)
    x, y = m.run("Tiles\\SlopeUp", x, y, 1)
    x, y = m.run("Tiles\\Block", x, y, 6)
    m.tile("Tiles\\WallRight", x, y)
    for lx in [60, 220, 380]:
        m.light(lx, 30, 200, (255, 240, 220))
    m.start(10, 2)
    m.trigger("Midway_trigger", 200, 10, 10, 30)
    m.trigger("Ambush_trigger", 240, 10, 10, 30)
    m.trigger("LevelEnd", 395, 10, 10, 30)
    m.spawn_box("Ambush_box", 270, 24, 40, 10)
    # The midway script drops a hepatitis B here, hunting, after the checkpoint: one placed on
    # the map would wait for a jump spline (a checkpoint does not keep its hunting state either),
    # and one that has travelled a map spline adds each later leap's points to it.
    m.spawn_box("HepB_box", 280, 30, 10, 4)
    m.baddie("Sperm", 60, 8)
    m.baddie("Syphillis", 320, 22)
    m.baddie("Clammy", 360, 30)
    return m


def level2():
    """Down a slope, leftwards, to Gonno's pit: the floor at y -695 from x 180 to 300, with
    Gonno rising through it at x 211-247."""
    m = Map(0.6)
    # The pit's floor runs on under Gonno, where it spits the swallowed squad out.
    m.tile("Tiles\\WallLeft", 180, -695)
    x, y = m.run("Tiles\\Block", 180, -695, 3)
    x, y = m.run("Tiles\\SlopeUp", x, y, 5)
    x, y = m.run("Tiles\\Block", x, y, 2)
    m.tile("Tiles\\WallRight", x, y)
    for lx, ly in [(530, -570), (400, -620), (260, -670)]:
        m.light(lx, ly, 200, (180, 255, 160))
    m.start(560, -593)
    m.trigger("Slime_trigger", 400, -660, 10, 35)
    m.trigger("Gonno_trigger", 285, -705, 10, 30)
    m.spawn_box("Gonno_box", 203, -720, 16, 30)
    m.baddie("HepB", 540, -593)
    m.baddie("Clammy", 450, -580)
    m.baddie("Sperm", 380, -630)
    return m


def level3():
    """From the HIV's ledge (it stands at x -562), down into the sump and up to the exit at
    y 80, above where the rising water stops (76.5)."""
    m = Map(0.5)
    m.tile("Tiles\\WallLeft", -640, 80)
    x, y = m.run("Tiles\\Block", -640, 80, 3)
    x, y = m.run("Tiles\\SlopeDown", x, y, 4)
    x, y = m.run("Tiles\\Block", x, y, 5)
    x, y = m.run("Tiles\\SlopeUp", x, y, 4)
    x, y = m.run("Tiles\\Block", x, y, 3)
    m.tile("Tiles\\WallRight", x, y)
    for lx, ly in [(-580, 100), (-420, 40), (-260, 20), (-80, 40), (60, 100)]:
        m.light(lx, ly, 200, (255, 210, 150))
    m.start(-530, 82)
    m.trigger("HIV_trigger", -515, 70, 10, 30)
    m.trigger("Water_trigger", -230, -10, 10, 30)
    m.trigger("LevelEnd", 85, 70, 10, 30)
    # The HIV taunts when the camera looks at it through these two points.
    m.camera("AIDS_cam_01", (-556, 92, 22), (-0.26, -0.17, -0.95))
    m.camera("AIDS_cam_03", (-558, 88, 14), (-0.27, 0, -0.96))
    m.baddie("Sperm", -250, 10)
    m.baddie("HepB", -200, 2)
    m.baddie("Clammy", 40, 95)
    return m


def level4():
    """The big egg rolls down Egg_spline to the bomb site at x -600; the lice eggs past it are
    the last targets."""
    m = Map(0.7)
    m.tile("Tiles\\WallLeft", -800, -280)
    x, y = m.run("Tiles\\Block", -800, -280, 10)
    m.tile("Tiles\\WallRight", x, y)
    for lx in [-740, -600, -460]:
        m.light(lx, -255, 200, (255, 190, 220))
    m.start(-770, -278)
    m.trigger("Fallopian_trigger", -700, -290, 10, 30)
    m.spline("Egg_spline", [(-560, -279), (-580, -279), (-600, -279)])
    m.baddie("Sperm", -650, -265)
    m.baddie("Egg", -520, -279, "0")
    m.baddie("Egg", -470, -279, "0")
    m.baddie("Egg", -430, -279, "0")
    return m


def main():
    os.makedirs(os.path.join(CONTENT, "levels"), exist_ok=True)
    write_tiledefs(os.path.join(CONTENT, "TileDefs.zcd"))
    names = ["Untitled Map", "Untitled Map 2", "Untitled Map 3", "Untitled Map 4", "Untitled Map 5"]
    for name, level in zip(names, [level0, level1, level2, level3, level4]):
        level().write(os.path.join(CONTENT, "levels", name + ".zcl"))


if __name__ == "__main__":
    main()
