#!/usr/bin/env python3
"""Writes the placeholder part data from the ship specs embedded in src/MissionsFactory.cs.

Run from the repository root: python3 assets/make_part_assets.py
- assets/Resources/Data/Parts.csv: the parts catalogue PartsManager reads (stats are placeholders);
- assets/Resources/Models/Lego/Buildable/Craft/<part>: part prefabs with only what the code looks up
  (bricks: a mesh child per material);
- assets/Resources/Prefabs/Blueprints/<Type>BlueprintSprites: blank blueprint sprites named after the parts;
- assets/Resources/Prefabs/ColorSchemeConfig: no per-part material lists.
"""
import collections, glob, json, os, re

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


# Placeholder layout: where a connector of each type sits on its part (the n-th one shifted along y).
OFFSETS = {'Core': (0, 0, 0), 'Engine': (0, 0, -1), 'Gun': (0, 0, 1), 'Flap': (0, -0.5, 0),
           'L_Wing': (-1, 0, 0), 'R_Wing': (1, 0, 0)}


def write_json(path, data):
    os.makedirs(os.path.dirname(path), exist_ok=True)
    open(path, 'w').write(json.dumps(data, separators=(',', ':')) + '\n')


def write_prefabs(names, connectors, materials, out='assets/Resources/Models/Lego/Buildable/Craft'):
    for f in glob.glob(out + '/*.json'):
        os.remove(f)
    for n in names:
        mats = sorted(materials.get(n) or ['Mat 1', 'Mat 2'], key=lambda m: int(m.split()[1]))
        children, count = [], collections.Counter()
        for c in sorted(connectors[n]):
            x, y, z = OFFSETS[part_type(c)]
            children.append({'name': c, 'position': {'x': x, 'y': round(y + 0.3 * count[part_type(c)], 2), 'z': z}})
            count[part_type(c)] += 1
        t = part_type(n)
        if t == 'Engine':
            children.append({'name': 'Nozzle', 'position': {'x': 0, 'y': 0, 'z': -0.5}})
        if t == 'Gun':
            children.append({'name': 'Muzzle', 'position': {'x': 0, 'y': 0, 'z': 0.5}})
        # The part is built of bricks: a child mesh per material, each a brick the collider tracker boxes and
        # the break-apart (ModelPhysics, GarageForceDelete) pops off; the part's root holds no mesh. The bricks
        # sit side by side, 0.1 apart along x, so each is pushed its own way.
        bricks = [{'name': 'Brick %d' % (i + 1), 'position': {'x': round(0.1 * i - 0.05 * (len(mats) - 1), 2), 'y': 0, 'z': 0},
                   'components': [{'type': 'MeshFilter', 'fields': {'m_Mesh': {'subMeshCount': 1}}},
                                  {'type': 'MeshRenderer', 'fields': {'m_Materials': ['res:Materials/' + m]}}]}
                  for i, m in enumerate(mats)]
        write_json('%s/%s.json' % (out, n), {'name': n, 'children': bricks + children})


def write_blueprints(names, out='assets/Resources/Prefabs/Blueprints'):
    by_type = collections.defaultdict(list)
    for n in names:
        by_type[part_type(n)].append(n)
    by_type['Extra'] = EXTRA_SPRITES
    for t, sprites in by_type.items():
        fields = {'m_sprites': ['res:Textures/Blueprints/' + s for s in sprites], 'm_hasType': t != 'Extra'}
        if t != 'Extra':
            fields['m_type'] = t
        write_json('%s/%sBlueprintSprites.json' % (out, t), {'type': 'BlueprintSpriteDatabase', 'fields': fields})


if __name__ == '__main__':
    names, connectors, materials = read_specs()
    write_catalogue(names)
    write_prefabs(names, connectors, materials)
    write_blueprints(names)
    # No part limits its palette to chosen materials: every Mat N of a part is paintable.
    write_json('assets/Resources/Prefabs/ColorSchemeConfig.json', {'type': 'ColorSchemeConfig', 'fields': {'m_configJson': '{}'}})
