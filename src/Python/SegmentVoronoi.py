#! python 3
# r: pyvoronoi
"""
Segment Voronoi for SegmentVoronoiCMP (runs on Rhino 8's Python 3 engine).

In:  input_segments  the environment's segments (Rhino.Geometry.Line), free space on their right
                     (Environment keeps its bound clockwise and its obstacles counter-clockwise).
Out: out_cells       one closed Rhino.Geometry.Polyline per Voronoi cell, the part of the cell on
                     the free-space side of its segment
     out_sites       the index of the segment each cell belongs to
     out_categories  pyvoronoi's source category of each cell: 0 single point, 1 segment start
                     point, 2 segment end point, 3 segment
"""
import math

import pyvoronoi
import Rhino.Geometry as rg

# The environment has Precision Scaling 0, so its coordinates are integers and a factor of 1 keeps
# them exact.
pv = pyvoronoi.Pyvoronoi(1)
for ln in input_segments:
    pv.AddSegment([[ln.From.X, ln.From.Y], [ln.To.X, ln.To.Y]])
pv.Construct()

vertices = pv.GetVertices()
edges = pv.GetEdges()


def same(p, q):
    return abs(p[0] - q[0]) < 1e-9 and abs(p[1] - q[1]) < 1e-9


def edge_points(index):
    """The points of an edge from its start up to, not including, its end; None if infinite."""
    e = edges[index]
    if e.start == -1 or e.end == -1:
        return None
    a = [vertices[e.start].X, vertices[e.start].Y]
    b = [vertices[e.end].X, vertices[e.end].Y]
    if e.is_linear:
        return [a]
    pts = [[p[0], p[1]] for p in pv.DiscretizeCurvedEdge(index, math.hypot(b[0] - a[0], b[1] - a[1]) / 10)]
    if len(pts) < 2:
        return [a]
    if not same(pts[0], a) and same(pts[-1], a):
        pts.reverse()
    return [a] + pts[1:-1]


def boundary(cell):
    """The cell's boundary as a cycle of points, with None where an infinite edge leaves it."""
    ring = []
    for index in cell.edges:
        pts = edge_points(index)
        if pts is None:
            if not ring or ring[-1] is not None:
                ring.append(None)
        else:
            for p in pts:
                if not ring or ring[-1] is None or not same(ring[-1], p):
                    ring.append(p)
    return ring


def on_right(a, b, p):
    return (b[0] - a[0]) * (p[1] - a[1]) - (b[1] - a[1]) * (p[0] - a[0]) < 0


def free_side(ring, a, b):
    """The chain of a segment cell's boundary between the segment's ends on its right side."""
    ia = next((i for i, p in enumerate(ring) if p is not None and same(p, a)), None)
    ib = next((i for i, p in enumerate(ring) if p is not None and same(p, b)), None)
    if ia is None or ib is None:
        return None
    n = len(ring)
    for start, end in ((ia, ib), (ib, ia)):
        chain = [ring[(start + k) % n] for k in range(((end - start) % n) + 1)]
        if len(chain) < 3 or any(p is None for p in chain):
            continue
        if all(on_right(a, b, p) for p in chain[1:-1]):
            return chain
    return None


out_cells = []
out_sites = []
out_categories = []
for cell in pv.GetCells():
    if cell.is_degenerate:
        continue
    ring = boundary(cell)
    if cell.contains_segment:
        s = input_segments[cell.site]
        pts = free_side(ring, [s.From.X, s.From.Y], [s.To.X, s.To.Y])
    else:
        # A point cell is kept whole when it is closed (a corner reaching into the free space).
        pts = None if cell.is_open or None in ring else ring
    if pts is None or len(pts) < 3:
        continue
    polyline = rg.Polyline([rg.Point3d(p[0], p[1], 0) for p in pts + [pts[0]]])
    out_cells.append(polyline)
    out_sites.append(cell.site)
    out_categories.append(cell.source_category)
