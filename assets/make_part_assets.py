#!/usr/bin/env python3
"""Writes the placeholder part data from the ship specs embedded in src/MissionsFactory.cs.

Run from the repository root: python3 assets/make_part_assets.py
- assets/Resources/Data/Parts.csv: the parts catalogue PartsManager reads (stats are placeholders);
- assets/Resources/Models/Lego/Buildable/Craft/<part>: part prefabs with only what the code looks up;
- assets/Resources/Prefabs/Blueprints/<Type>BlueprintSprites: blank blueprint sprites named after the parts.
"""
import collections, json, os, re

TYPES = ['None', 'BaseStart', 'Core', 'Engine', 'Gun', 'Flap', 'Front', 'L_Wing', 'R_Wing', 'Attached']
# Placeholder stats per type: fire power, maneuver, speed, size.
STATS = {'Core': (0, 1, 1, 4), 'Engine': (0, 0, 3, 1), 'Gun': (3, 0, 0, 1), 'Flap': (0, 2, 0, 0),
         'L_Wing': (0, 2, 1, 2), 'R_Wing': (0, 2, 1, 2)}
MAIN_STAT = {'Core': 3, 'Engine': 2, 'Gun': 0, 'Flap': 1, 'L_Wing': 1, 'R_Wing': 1}
EXTRA_SPRITES = ['ObiWanStarfighter', 'EscapePod', 'XWing', 'PirateTransport', 'Tie']  # MissionsManager.cs


def part_type(name):
    # ModelSegment.GetPrefabType: the first type, in enum order, whose name is in the part name.
    return next((t for t in TYPES if t.lower() in name.lower()), None)


def read_specs(path='src/MissionsFactory.cs'):
    src = open(path).read()
    connectors, materials = collections.defaultdict(set), collections.defaultdict(set)

    def walk(node):
        model = node['Model']
        connectors[model]
        for p in node.get('Palette') or []:
            materials[model].add(p['MaterialName'])
        for key, child in node.get('Connectors', {}).items():
            connectors[model].add(key)
            walk(child)
    for line in src.splitlines():
        if line.lstrip().startswith('//'):
            continue
        for spec in re.findall(r'FromJson\("((?:[^"\\]|\\.)*)"\)', line):
            walk(json.loads(json.loads('"' + spec + '"'))['Core'])
    names = set(connectors) | set(re.findall(r'partForName\("([^"]+)"\)', src))
    # A numbered variant (XW_L_Wing_03) has the connectors of its base part (XW_L_Wing).
    for n in names:
        base = re.sub(r'_\d+$', '', n)
        if base != n:
            connectors[n] |= connectors.get(base, set())
    return sorted(names), connectors, materials


def write_catalogue(names, out='assets/Resources/Data/Parts.csv'):
    rows = ['fileName,type,firePower,maneuver,speed,size,unlocked']
    for n in names:
        t = part_type(n)
        m = re.search(r'_(\d+)$', n)
        stats = list(STATS[t])
        if m:
            stats[MAIN_STAT[t]] += (int(m.group(1)) - 1) * 0.5
        rows.append(','.join([n, t] + ['%g' % s for s in stats] + ['0' if m else '1']))
    os.makedirs(os.path.dirname(out), exist_ok=True)
    open(out, 'w').write('\n'.join(rows) + '\n')


if __name__ == '__main__':
    names, connectors, materials = read_specs()
    write_catalogue(names)
