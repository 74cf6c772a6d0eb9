const { run, visibleRows, check } = require('./browser');

run(async ({ page }) => {
  const rows = await visibleRows(page);
  check(JSON.stringify(rows) === JSON.stringify(['11', '21', '31', '41']), 'visible rows ' + rows);
});
