# Stand-in for the game's missing art: makes a blank placeholder for every asset listed in
# assets.txt (beside this script), in the XNA stand-in's own asset format (described in
# stubs/Xna/Content/ContentReader.cs), under the Content folder given.
# Usage: python3 make_placeholders.py <Content folder>
import os
import struct
import sys

LIST = os.path.join(os.path.dirname(os.path.abspath(__file__)), 'assets.txt')
GRAPHICS = 'Microsoft.Xna.Framework.Graphics.'


def clean(name):
    """An asset name with '/' separators, as the stand-in's content manager keys it."""
    return '/'.join(part for part in name.replace('\\', '/').split('/') if part)


# BinaryWriter encodings.
def string(value):
    data = value.encode('utf-8')
    length, prefix = len(data), b''
    while length >= 0x80:
        prefix += bytes([length & 0x7f | 0x80])
        length >>= 7
    return prefix + bytes([length]) + data


def i32(value):
    return struct.pack('<i', value)


def floats(*values):
    return struct.pack('<%df' % len(values), *values)


def obj(type_name, payload=b''):
    """An object: its type (or reader) name, then its payload."""
    return string(type_name) + payload


NULL = string('')


def text(value):
    """A string member: strings are reference types, so they are written as objects."""
    return obj('System.String', string(value))


def array(type_name, elements):
    return obj(type_name + '[]', i32(len(elements)) + b''.join(elements))


class Writer:
    def __init__(self, lines):
        self.defined = {}
        self.weather = {}
        for kind, name, args in lines:
            if kind == 'weather-entry':
                self.weather.setdefault(name, []).append(args)
            else:
                self.defined[clean(name)] = kind

    def reference(self, source, target, kind):
        """An external reference, relative to the referring asset's folder as XNA writes it."""
        if self.defined.get(clean(target)) != kind:
            sys.exit('%s refers to %s, which assets.txt does not list as a %s' % (source, target, kind))
        return string(os.path.relpath(clean(target), os.path.dirname(clean(source)) or '.'))

    def texture(self, size):
        width, height = (int(n) for n in size.split('x'))
        return obj(GRAPHICS + 'Texture2D', i32(width) + i32(height))

    def particle_effects(self, source, shader, count):
        """ParticleEffectReader: the particle shader, then `count` plain particle settings."""
        settings = obj('PalmEngine.Particles.ParticleSettings',
                       text('placeholder') + floats(0, 0, 0)  # Marker: Name, Position
                       + floats(0, 0, 0) + floats(-10, 0, -10) + floats(10, 100, 10) + floats(0, 0, 0)
                       + floats(0, 0, 1, 0.1) + i32(0) + i32(0)  # rotation min/max, life, interval; blend, frame
                       + array('PalmEngine.Particles.ParticleSettings+TintKeyframe', [
                           floats(0, 1, 1, 1, 0), floats(0.3, 1, 1, 1, 1),
                           floats(0.7, 1, 1, 1, 1), floats(1, 1, 1, 1, 0)])
                       + array('PalmEngine.Particles.ParticleSettings+Keyframe', [
                           floats(0, 5), floats(0.4, 5), floats(0.6, 5), floats(1, 5)]))
        return obj('PalmEngine.Particles.ParticleEffectReader',
                   self.reference(source, shader, 'shader')
                   + array('PalmEngine.Particles.ParticleSettings', [settings] * count))

    def model(self, name, shader, particle_shader, options):
        """ModelReader: blank parts (a single triangle each; one unless "partsN"), bounding
        sphere, model data, tag, particle effects."""
        count = next((int(o[5:]) for o in options if o.startswith('parts')), 1)
        elements = [(0, 'Vector3', 'Position'), (12, 'Vector3', 'Normal'), (24, 'Vector2', 'TextureCoordinate')]
        declaration = obj(GRAPHICS + 'VertexDeclaration', i32(len(elements)) + b''.join(
            struct.pack('<hh', 0, offset) + string(fmt) + string('Default') + string(usage) + bytes([0])
            for offset, fmt, usage in elements))
        part = (i32(1) + i32(3) + i32(3) + i32(32)  # triangles, vertices, indices, vertex stride
                + declaration
                + obj(GRAPHICS + 'VertexBuffer', i32(3 * 32) + bytes(3 * 32))
                + obj(GRAPHICS + 'IndexBuffer', string('SixteenBits') + i32(6) + struct.pack('<3H', 0, 1, 2))
                + b'\0' + b'\0'  # no diffuse texture, no normal map
                + self.reference(name, shader, 'shader'))
        markers = []
        if 'spline' in options:
            markers.append(obj('PalmEngine.Spline', text('spline') + floats(0, 0, 0)
                               + array('Microsoft.Xna.Framework.Vector3', [floats(0, 0, 0), floats(0, 10, 0)])))
        data = obj('PalmEngine.ModelData', NULL + array('PalmEngine.Marker', markers)
                   + floats(16) + floats(1, 1, 1) + floats(1, 1, 1) + floats(0.2, 0.2, 0.2))
        return obj('PalmEngine.Rendering.ModelReader',
                   i32(count) + part * count
                   + obj('Microsoft.Xna.Framework.BoundingSphere', floats(0, 0, 0, 100))
                   + data + string('')
                   + self.particle_effects(name, particle_shader, 1 if 'particles' in options else 0))

    def weather_table(self, name):
        entries = []
        for entry_name, sky, *numbers in self.weather[name]:
            self.reference(name, sky, 'texture')
            entries.append(obj('PalmEngine.WeatherSetting', text(entry_name) + text(sky)
                               + floats(*(float(n) for n in numbers))))
        return obj('PalmEngine.WeatherSettings', array('PalmEngine.WeatherSetting', entries) + NULL)

    def asset(self, kind, name, args):
        if kind == 'texture':
            return self.texture(args[0] if args else '64x64')
        if kind == 'font':
            return obj(GRAPHICS + 'SpriteFont', floats(float(args[0])))
        if kind == 'effect':
            return obj(GRAPHICS + 'Effect')
        if kind == 'shader':
            return obj('PalmEngine.Rendering.ShaderReader', string(args[0]) + string('') + obj(GRAPHICS + 'Effect'))
        if kind == 'model':
            return self.model(name, args[0], args[1], args[2:])
        if kind == 'particles':
            return self.particle_effects(name, args[0], 1)
        if kind == 'sprite':
            frame_width, frame_height = (int(n) for n in args[1].split('x'))
            return obj('PalmEngine.PackedSpriteReader', self.texture(args[0]) + i32(frame_width) + i32(frame_height))
        if kind == 'weather':
            return self.weather_table(name)
        sys.exit('assets.txt: unknown kind ' + kind)


def main():
    content = sys.argv[1]
    lines = []
    with open(LIST, encoding='utf-8') as listing:
        for line in listing:
            words = line.split()
            if words and not words[0].startswith('#'):
                lines.append((words[0], words[1], words[2:]))
    writer = Writer(lines)
    for kind, name, args in lines:
        if kind == 'weather-entry':
            continue
        path = os.path.join(content, *clean(name).split('/'))
        os.makedirs(os.path.dirname(path), exist_ok=True)
        with open(path, 'wb') as out:
            out.write(writer.asset(kind, name, args))


main()
