const { test, after } = require('node:test');
const assert = require('node:assert');
const fs = require('node:fs');
const os = require('node:os');
const path = require('node:path');
const edge = require('edge-js');

const assemblyFile = path.join(__dirname, '..', 'bin', 'LibLicenseManager.dll');
const call = (methodName, input) =>
  edge.func({ assemblyFile, typeName: 'LibLicenseManager.Startup', methodName })(input, true);
const dir = fs.mkdtempSync(path.join(os.tmpdir(), 'license-'));
after(() => fs.rmSync(dir, { recursive: true }));
let stores = 0;
const store = () => path.join(dir, `licenses${stores++}.xml`);

test('AddLicense stores licences that GetLicenseXML returns in order', () => {
  const p = store();
  const first = '<license owner="Zoë"/>';
  const second = '<license owner="Max"/>';
  assert.strictEqual(call('AddLicense', { path: p, xml: first }), true);
  assert.strictEqual(call('AddLicense', { path: p, xml: second }), true);
  assert.strictEqual(call('GetLicenseXML', { path: p }), first + '\n' + second + '\n');
});

test('GetLicenseXML with no store returns an empty string', () => {
  assert.strictEqual(call('GetLicenseXML', { path: store() }), '');
});

test('VerifyLicenseKey returns 0', () => {
  assert.strictEqual(call('VerifyLicenseKey', { path: store(), key: 'ABCD-1234' }), 0);
});

test('VerifyLicenseXML refuses a stored licence', () => {
  const p = store();
  const xml = '<license owner="Max"/>';
  call('AddLicense', { path: p, xml });
  assert.strictEqual(call('VerifyLicenseXML', { path: p, xml }), false);
});

test('AddLicense returns false when the store cannot be written', () => {
  const p = path.join(dir, 'missing', 'licenses.xml');
  assert.strictEqual(call('AddLicense', { path: p, xml: '<license/>' }), false);
});
