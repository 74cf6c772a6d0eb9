// Opens the demo page in Debian's headless Chromium; each scenario file uses it and exits non-zero
// on the first failed check, after printing what it saw.
const { chromium } = require('playwright-core');

const url = process.env.TREEGRID_URL || 'http://127.0.0.1:8080/Default.aspx';

async function openDemo() {
  const browser = await chromium.launch({
    executablePath: '/usr/bin/chromium',
    args: ['--no-sandbox', '--disable-gpu', '--disable-quic', '--no-first-run',
      '--disable-background-networking', '--disable-component-update', '--disable-sync'],
  });
  const page = await browser.newPage();
  const errors = [];
  const requests = [];
  page.on('pageerror', (e) => errors.push(String(e)));
  // A missing favicon is the only load error the demo page may have.
  page.on('console', (m) => {
    if (m.type() === 'error' && !m.text().startsWith('Failed to load resource')) errors.push(m.text());
  });
  page.on('response', (r) => {
    if (r.status() >= 400 && !r.url().endsWith('/favicon.ico')) errors.push(r.status() + ' ' + r.url());
  });
  page.on('request', (r) => { if (r.method() === 'POST') requests.push(r.url()); });
  await page.goto(url);
  return { browser, page, errors, requests };
}

// The visible data rows' first cell texts, in table order. A clicked javascript: link runs in a
// task of its own after click() returns, so the rows are read a moment later.
async function visibleRows(page) {
  await page.waitForTimeout(100);
  return page.$$eval('#TreeGrid tr[id]', (rows) => rows
    .filter((r) => r.style.display !== 'none')
    .map((r) => r.cells[0].innerText.trim()));
}

// The row whose first cell reads text.
function row(page, text) {
  return page.locator('#TreeGrid tr[id]', { has: page.locator(`td:first-child span:text-is("${text}")`) });
}

function check(ok, message) {
  if (!ok) {
    console.error('FAILED: ' + message);
    process.exit(1);
  }
}

async function run(scenario) {
  const ctx = await openDemo();
  try {
    await scenario(ctx);
    check(ctx.errors.length === 0, 'script errors: ' + ctx.errors.join('; '));
  } catch (e) {
    check(false, String(e && e.stack || e));
  } finally {
    await ctx.browser.close();
  }
}

module.exports = { run, visibleRows, row, check };
