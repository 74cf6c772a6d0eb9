// Expand and collapse in the browser, with no request to the server, and the state kept across
// the next postback.
const { run, visibleRows, row, check } = require('./browser');

run(async ({ page, requests }) => {
  const plus = (text) => row(page, text).locator('a[id^="TreeGrid_i"]:not([id^="TreeGrid_img"])');
  await plus('11').click();
  let rows = await visibleRows(page);
  check(JSON.stringify(rows) === JSON.stringify(['11', '1a1', '1b1', '21', '31', '41']), 'after expanding value_1: ' + rows);
  check((await plus('11').locator('img').getAttribute('alt')) === 'Collapse', 'minus after expanding');
  await plus('1a1').click();
  rows = await visibleRows(page);
  check(rows.length === 12 && rows[2] === '1a甲1' && rows[7] === '1a己1', 'after expanding value_11: ' + rows);
  await plus('11').click();
  rows = await visibleRows(page);
  check(JSON.stringify(rows) === JSON.stringify(['11', '21', '31', '41']), 'after collapsing value_1: ' + rows);
  await plus('11').click();
  rows = await visibleRows(page);
  check(rows.length === 12, 'value_11 stayed expanded: ' + rows);
  check(requests.length === 0, 'requests: ' + requests);

  await row(page, '1a甲1').locator('text=Edit').click();
  await page.waitForSelector('input[id*="TxtSixth"]');
  check(await row(page, '1a甲1').locator('input[id*="TxtSixth"]').count() === 1, 'value_111 in edit mode');
  rows = await visibleRows(page);
  check(rows.length === 12, 'still expanded after the postback: ' + rows);

  // After the partial postback the script's data is current: collapse and expand again.
  await plus('1a1').click();
  rows = await visibleRows(page);
  check(rows.length === 6, 'value_11 collapsed after the postback: ' + rows);

  // A click on a node's icon shows it selected at once, then the postback selects it.
  const selected = await page.evaluate(() => TreeGrid_Data.selectedClass);
  await row(page, '21').locator('a[id^="TreeGrid_img"]').click();
  await page.waitForFunction(() => TreeGrid_Data.selectedTd !== '');
  check(await row(page, '21').locator('div.' + selected.split(' ').pop()).count() === 1, 'value_2 selected');
  await row(page, '31').locator('a[id^="TreeGrid_img"]').click();
  await page.waitForFunction(() => TreeGrid_Data.selectedTd !== 'TreeGrid_td2' && document.querySelectorAll('div.' + TreeGrid_Data.selectedClass.split(' ').pop()).length === 1);
  check(await row(page, '31').locator('div.' + selected.split(' ').pop()).count() === 1, 'value_3 selected');
  check(await row(page, '21').locator('div.' + selected.split(' ').pop()).count() === 0, 'value_2 no longer');
  // A nested node's link carries a path with '\\' in it.
  await Promise.all([page.waitForResponse((r) => r.request().method() === 'POST'),
    row(page, '1b1').locator('a[id^="TreeGrid_img"]').click()]);
  await page.waitForTimeout(500);
  check(await row(page, '1b1').locator('div.' + selected.split(' ').pop()).count() === 1, 'value_12 selected');
});
