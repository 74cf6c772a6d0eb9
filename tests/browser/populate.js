// Populate on demand from the browser through a client callback, then postback with the
// populated rows still there.
const { run, visibleRows, row, check } = require('./browser');

run(async ({ page }) => {
  const plus = (locator) => locator.locator('a[id^="TreeGrid_i"]:not([id^="TreeGrid_img"])');
  const navigations = [];
  page.on('framenavigated', (f) => navigations.push(f.url()));
  await plus(row(page, '31')).click();
  await page.waitForFunction(() => document.querySelectorAll('#TreeGrid tr[id]').length > 23);
  let rows = await visibleRows(page);
  check(JSON.stringify(rows) === JSON.stringify(['11', '21', '31', 'new', 'new', '41']), 'after value_3: ' + rows);
  check((await plus(row(page, '31')).locator('img').getAttribute('alt')) === 'Collapse', 'minus on value_3');
  check(navigations.length === 0, 'page reloaded');

  await plus(row(page, 'new').first()).click();
  await page.waitForFunction(() => document.querySelectorAll('#TreeGrid tr[id]').length > 25);
  rows = await visibleRows(page);
  check(JSON.stringify(rows) === JSON.stringify(['11', '21', '31', 'new', 'new', 'new', 'new', '41']), 'after new1: ' + rows);

  await plus(row(page, '31')).click();
  rows = await visibleRows(page);
  check(JSON.stringify(rows) === JSON.stringify(['11', '21', '31', '41']), 'after collapsing value_3: ' + rows);

  await plus(row(page, '41')).click();
  await page.waitForFunction(() => document.querySelectorAll('#TreeGrid tr[id]').length > 27);
  const ids = await page.$$eval('#TreeGrid tr[id] td[id]', (tds) => tds.map((td) => td.id));
  check(new Set(ids).size === ids.length, 'td ids clash: ' + ids);
  const rowIds = await page.$$eval('#TreeGrid tr[id]', (trs) => trs.map((tr) => tr.id));
  check(new Set(rowIds).size === rowIds.length, 'row ids clash: ' + rowIds);

  // Edit on the first row populated under value_4.
  const populated = page.locator('#TreeGrid tr[id]', { has: page.locator('td:first-child span:text-is("new")') });
  const target = populated.last();
  const targetId = await target.getAttribute('id');
  await target.locator('text=Edit').click();
  await page.waitForSelector('#' + targetId + ' input[id*="TxtSixth"]');
  rows = await visibleRows(page);
  check(JSON.stringify(rows) === JSON.stringify(['11', '21', '31', '41', 'new', 'new']), 'after the postback: ' + rows);
  check(await page.locator('#TreeGrid tr[id]').count() === 29, 'populated rows kept');
  await plus(row(page, '31')).click();
  rows = await visibleRows(page);
  check(rows.length === 10, 'value_3 and new1 still populated: ' + rows);
});
