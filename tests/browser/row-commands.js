// Edit, Update, Cancel and Remove in the browser, where the grid sits in an UpdatePanel.
const { run, row, check } = require('./browser');

run(async ({ page }) => {
  const hint = page.locator('#LblHint');
  await row(page, '11').locator('text=Edit').click();
  await page.waitForSelector('input[id*="TxtSixth"]');
  check((await hint.innerText()).includes('[Event Name:Edit]'), 'hint after Edit');
  check(await row(page, '11').locator('text=Update').isVisible(), 'Update shown');
  await page.fill('input[id*="TxtSixth"]', 'abc');
  await row(page, '11').locator('text=Update').click();
  await page.waitForSelector('input[id*="TxtSixth"]', { state: 'detached' });
  check((await row(page, '11').locator('td').nth(5).innerText()).trim() === 'abc', 'abc saved');
  check((await hint.innerText()).includes('[Event Name:Update]'), 'hint after Update');

  await row(page, '11').locator('text=Edit').click();
  await page.waitForSelector('input[id*="TxtSixth"]');
  await page.fill('input[id*="TxtSixth"]', 'zzz');
  await row(page, '11').locator('text=Cancel').click();
  await page.waitForSelector('input[id*="TxtSixth"]', { state: 'detached' });
  check((await row(page, '11').locator('td').nth(5).innerText()).trim() === 'abc', 'Cancel kept abc');

  await row(page, '11').locator('text=Edit').click();
  await page.waitForSelector('input[id*="TxtSixth"]');
  await page.fill('input[id*="TxtSixth"]', '16');
  await row(page, '11').locator('text=Update').click();
  await page.waitForSelector('input[id*="TxtSixth"]', { state: 'detached' });

  await row(page, '41').locator('text=Remove').click();
  await row(page, '41').waitFor({ state: 'detached' });
  await row(page, '21').locator('text=Edit').click();
  await page.waitForSelector('input[id*="TxtSixth"]');
  check(await row(page, '41').count() === 0, 'value_4 stays removed');
});
