// Writes the test PSDs with ag-psd (see the README); the tests use the committed files.
const fs = require('fs');
require('ag-psd/dist/helpers').MOCK_HANDLERS = true; // lets raw image resources 1028 and 1058 be written
const { writePsdBuffer } = require('ag-psd');

const pixels = (w, h) => ({ width: w, height: h, data: new Uint8ClampedArray(w * h * 4).fill(200) });
const layer = (name, extra) => Object.assign({ name, top: 0, left: 0, imageData: pixels(8, 8) }, extra);
const pt = (value) => ({ value, units: 'Points' });

// Exif: little-endian TIFF; IFD0 holds Make, Orientation and the Exif sub-IFD with ExposureTime 1/250.
const exif = Buffer.alloc(88);
exif.write('II*\0', 0, 'latin1'); exif.writeUInt32LE(8, 4);
exif.writeUInt16LE(3, 8);
[[0x010F, 2, 9, 50], [0x0112, 3, 1, 6], [0x8769, 4, 1, 60]].forEach(([tag, type, count, value], i) => {
  const at = 10 + i * 12;
  exif.writeUInt16LE(tag, at); exif.writeUInt16LE(type, at + 2); exif.writeUInt32LE(count, at + 4); exif.writeUInt32LE(value, at + 8);
});
exif.write('Dalrivex\0', 50, 'latin1');
exif.writeUInt16LE(1, 60); exif.writeUInt16LE(0x829A, 62); exif.writeUInt16LE(5, 64); exif.writeUInt32LE(1, 66);
exif.writeUInt32LE(80, 70); exif.writeUInt32LE(1, 80); exif.writeUInt32LE(250, 84);

// IPTC: a record 1 dataset, then record 2's object name and two keywords.
const dataset = (record, number, text) => {
  const value = Buffer.from(text, 'utf8');
  return Buffer.concat([Buffer.from([0x1C, record, number, value.length >> 8, value.length & 255]), value]);
};
const iptc = Buffer.concat([dataset(1, 90, '\x1B%G'), dataset(2, 5, 'Sunset'), dataset(2, 25, 'beach'), dataset(2, 25, 'sea')]);

const red = {
  text: 'Hello world', transform: [1, 0, 0, 1, 10, 20],
  bounds: { left: pt(1), top: pt(2), right: pt(101), bottom: pt(42) },
  style: { font: { name: 'ArialMT' }, fontSize: 24, fillColor: { r: 255, g: 0, b: 0 } },
  paragraphStyle: { justification: 'center', firstLineIndent: 5, startIndent: 10, endIndent: 15, spaceBefore: 3, spaceAfter: 7 },
};
const blue = {
  text: 'Café (menu)', transform: [1, 0, 0, 1, 5, 30],
  style: { font: { name: 'TimesNewRomanPSMT' }, fontSize: 18, fillColor: { r: 0, g: 64, b: 255 } },
  paragraphStyle: { justification: 'right' },
};

fs.writeFileSync('layers.psd', writePsdBuffer({
  width: 64, height: 48,
  imageResources: { _ir1058: exif, _ir1028: iptc },
  children: [
    layer('Background'),
    layer('Hidden', { hidden: true }),
    { name: 'Group', opened: true, children: [layer('Inner')] },
    layer('Red', { text: red }),
    layer('Blue', { text: blue }),
  ],
}));
fs.writeFileSync('plain.psd', writePsdBuffer({ width: 5, height: 3, children: [layer('Only')] }));
