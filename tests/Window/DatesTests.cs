/*
 * Drives the date, time and calendar pages of a fresh window through their controls and checks the
 * text, list rows and grid cells they show. Each test builds a page by calling the window's
 * private page method, then sets pickers, combo boxes and numbers, and reads back labels found by
 * accessible name or font. The constructor writes a Saturday–Sunday weekend, a month calendar
 * scope and one saved holiday into the window's settings object before any page is built, so the
 * expected counts below are worked out around that holiday.
 */
using ElbeTra;
using static PriraLor.Tests.WindowTestKit;

namespace PriraLor.Tests;

/// <summary>The Dates, Time and Calendar tabs' jobs through their pages, with a saved holiday on Friday 8 March 2024.</summary>
public class DatesTests
{
    private static readonly string NL = Environment.NewLine;
    private readonly MainForm _form = NewWindow();
    private readonly PriraLorSettings _s;

    public DatesTests()
    {
        _s = Get<PriraLorSettings>(_form, "_s");
        (_s.Weekend, _s.CalendarScope) = ("sat-sun", "Month");
        _s.Holidays = [new SavedHoliday { Key = "2024-03-08", Name = "Women's Day" }];
    }

    private Control Page(string name) => Call<Control>(_form, name);
    /// <summary>
    /// Leaves out the inner parts of up-down controls, so a NumericUpDown's own edit box is not
    /// counted among the page's text boxes and the indexes used in the tests point only at the
    /// page's own fields.
    /// </summary>
    private static List<T> Of<T>(Control page) => All(page).OfType<T>().Where(c => c is not Control { Parent: UpDownBase }).ToList();
    private static string Text(Control page, string title) => Find<Label>(page, l => l.AccessibleName == title).Text;
    private static void Click(Control page, string text) => Find<Button>(page, b => b.Text == text).PerformClick();
    private static string Row(Control page, string label) =>
        Of<ListView>(page)[0].Items.Cast<ListViewItem>().First(i => i.Text == label).SubItems[1].Text;

    /// <summary>
    /// Sets the page's date pickers in order, first value to first picker; pickers past the last
    /// value keep their dates, as the Age test relies on when it changes only the birth date.
    /// </summary>
    private static void Pick(Control page, params DateTime[] values)
    {
        var pickers = Of<DateTimePicker>(page);
        for (var i = 0; i < values.Length; i++) pickers[i].Value = values[i];
    }

    [Fact]
    public void DaysBetween() => OnUiThread(() =>
    {
        var page = Page("DaysBetween");
        Pick(page, new(2024, 3, 4), new(2024, 3, 15));
        // 4 to 15 March 2024 is 11 days; 9 and 10 March are the 2 weekend days, and Friday 8 March
        // is the saved holiday, leaving 8 working days.
        Assert.Contains($"Days: 11{NL}", Text(page, "Days Between"));
        Assert.EndsWith("Weekend days: 2  |  Working days: 8", Text(page, "Days Between"));
        // Ticking the first box raises the working count by one weekday, to 9.
        Of<CheckBox>(page)[0].Checked = true;
        Assert.EndsWith("Working days: 9", Text(page, "Days Between"));
        Of<ComboBox>(page)[0].SelectedIndex = 3; // Friday only: the holiday falls on the weekend
        // Choosing a weekend writes straight to the shared settings object.
        Assert.Equal("fri", _s.Weekend);
        // With only Fridays as the weekend, the holiday no longer takes a day of its own, and the
        // count comes to 10.
        Assert.EndsWith("Working days: 10", Text(page, "Days Between"));
    });

    [Fact]
    public void AddAndShift() => OnUiThread(() =>
    {
        var add = Page("AddSubtract");
        Pick(add, new DateTime(2024, 1, 31));
        var amounts = Of<NumericUpDown>(add); // Years, Months, Weeks, Days, ...
        (amounts[3].Value, amounts[1].Value) = (0, 1);
        // 31 January plus one month, with days set to 0, gives 29 February, the last day of
        // February in a leap year.
        Assert.StartsWith("Date: 2024-02-29 (Thursday)", Text(add, "Add & Subtract"));

        var shift = Page("ShiftPage");
        Pick(shift, new DateTime(2024, 3, 7));
        // Moving Thursday 7 March by 2 with the fourth amount gives Saturday 9 March.
        Of<NumericUpDown>(shift)[3].Value = 2;
        Assert.Equal("Saturday, 9 March 2024", Row(shift, "Result"));
        Of<ComboBox>(shift)[0].SelectedIndex = 1; // working days skip the holiday and the weekend
        // Friday 8 is the holiday and 9–10 are the weekend, so the first working day is Monday 11
        // and the second is Tuesday 12.
        Assert.Equal("Tuesday, 12 March 2024", Row(shift, "Result"));
    });

    [Fact]
    public void DayFactsAndNthWeekday() => OnUiThread(() =>
    {
        var page = Page("DayFacts");
        Pick(page, new DateTime(2024, 3, 8));
        // 8 March 2024 falls in week 10 and is the saved holiday, whose name follows the facts.
        Assert.Contains($"Day 8 of 31 in March{NL}Week 10 of the year{NL}Decade 2020s, century 21st{NL}A holiday, in Q1 of a leap year{NL}Women's Day{NL}", Text(page, "Day Facts"));
        var boxes = Of<ComboBox>(page); // weekend, nth, weekday, month
        var answer = Find<Label>(page, l => l.Font.Bold);
        (boxes[1].SelectedIndex, boxes[2].SelectedIndex, boxes[3].SelectedIndex) = (4, 4, 2);
        Of<NumericUpDown>(page)[0].Value = 2024;
        // Indexes count from zero: fifth, Friday and March in 2024 give Friday 29 March.
        Assert.Equal("Friday, 29 March 2024", answer.Text);
        (boxes[2].SelectedIndex, boxes[3].SelectedIndex) = (0, 1);
        // Monday in February at indexes 0 and 1 has no fifth occurrence, since the Mondays of
        // February 2024 are 5, 12, 19 and 26.
        Assert.Equal("That does not exist in that month.", answer.Text);

        var nth = Page("NthWeekdayPage");
        var lookup = Of<ComboBox>(nth); // nth, weekday, month
        (lookup[0].SelectedIndex, lookup[1].SelectedIndex, lookup[2].SelectedIndex) = (4, 0, 1);
        Of<NumericUpDown>(nth)[0].Value = 2024;
        // The same lookup on its own page reports the missing fifth Monday in its 11-point label.
        Assert.StartsWith("There is no fifth Monday in February 2024.", Find<Label>(nth, l => l.Font.Size == 11).Text);
    });

    [Fact]
    public void Age() => OnUiThread(() =>
    {
        var page = Page("AgeTool");
        Pick(page, new(1990, 5, 15), new(2024, 3, 8));
        // From 15 May 1990 to 8 March 2024, 33 years and 9 months reach 15 February, and 14 days
        // of leap February plus 8 give 22. The next birthday, 15 May 2024, is a Wednesday, 23 + 30
        // + 15 = 68 days away.
        Assert.Equal($"Age: 33 years, 9 months, 22 days (12,351 days lived){NL}Turns 34 on a Wednesday{NL}Next birthday in 68 days", Text(page, "Age"));
        // Only the first picker, the birth date, moves past the second.
        Pick(page, new DateTime(2025, 1, 1));
        Assert.Equal("Born after that, so there is no age yet.", Text(page, "Age"));
    });

    /// <summary>
    /// Fills a shift page: 22:00 to 06:30 the next morning is 8h 30m, and taking 30 off with the
    /// first number leaves 8 hours. The two boxes then give 8 × 20 = 160 pay and 1 hour over a
    /// 7-hour day.
    /// </summary>
    private static Control Shift(Control page)
    {
        Pick(page, DateTime.Today.AddHours(22), DateTime.Today.AddHours(6.5));
        Of<NumericUpDown>(page)[0].Value = 30;
        (Of<TextBox>(page)[0].Text, Of<TextBox>(page)[1].Text) = ("20", "7");
        return page;
    }

    [Fact]
    public void OvernightShiftWithBreakPayAndOvertime() => OnUiThread(() =>
    {
        Assert.Equal($"Worked: 8h 00m 00s{NL}Pay: 160.00{NL}Over the 7-hour day: 1h 00m 00s", Text(Shift(Page("ShiftTool")), "Shift & Pay"));
        // The Time tab's page reads the same inputs into list rows.
        var page = Shift(Page("TimePage"));
        Assert.Equal(("8h 00m 00s", "Yes", "1h 00m 00s", "160.00"), (Row(page, "Duration"), Row(page, "Crosses midnight"), Row(page, "Overtime"), Row(page, "Pay")));
    });

    [Fact]
    public void SpanBetweenDateTimes() => OnUiThread(() =>
    {
        var span = Page("SpanTool");
        Pick(span, new(2024, 6, 8, 9, 0, 0), new(2024, 6, 10, 17, 30, 0));
        // 2 days and 8.5 hours make 56.5 hours, and 56.5 × 3600 = 203,400 seconds.
        Assert.StartsWith($"Exact: 2 days, 8h 30m 00s{NL}Seconds: 203,400", Text(span, "Between Date-Times"));
        var page = Page("DateSpan");
        Pick(page, new(2024, 6, 8, 9, 0, 0), new(2024, 6, 10, 17, 30, 0));
        Assert.Equal("2d 8h 30m 00s", Row(page, "Duration"));
    });

    [Fact]
    public void TimeInAnotherZone() => OnUiThread(() =>
    {
        // The zone boxes are set by index in the system zone list, so the test relies on both
        // boxes listing zones in that same order.
        var zones = TimeZoneInfo.GetSystemTimeZones().ToList();
        var (berlin, newYork) = (zones.FindIndex(z => z.Id == "Europe/Berlin"), zones.FindIndex(z => z.Id == "America/New_York"));
        var page = Page("TimeZones");
        (Of<ComboBox>(page)[0].SelectedIndex, Of<ComboBox>(page)[1].SelectedIndex) = (berlin, newYork);
        Pick(page, new DateTime(2024, 7, 1, 12, 0, 0));
        // Noon in Berlin in July (UTC+2) is 06:00 in New York (UTC−4), six hours behind.
        Assert.Equal(("Mon, 01 Jul 2024 · 06:00:00", "−06:00"), (Row(page, "In America/New_York"), Row(page, "Difference")));
        var tool = Page("ZoneTool");
        (Of<ComboBox>(tool)[0].SelectedIndex, Of<ComboBox>(tool)[1].SelectedIndex) = (berlin, newYork);
        Pick(tool, new DateTime(2024, 7, 1, 12, 0, 0));
        Assert.Contains("is Mon 1 Jul 2024 06:00 in", Text(tool, "Time Zones"));
    });

    [Fact]
    public void SavesAndRemovesHolidays() => OnUiThread(() =>
    {
        var page = Page("SavedHolidaysPage");
        Pick(page, new DateTime(2024, 12, 24));
        Of<TextBox>(page)[0].Text = "Christmas";
        Of<NumericUpDown>(page)[0].Value = 3;
        // Saving with 3 adds entries for 24, 25 and 26 December, named Christmas 1 to 3, so the
        // list holds four entries with the existing holiday.
        Click(page, "Save holiday");
        var list = Of<ListView>(page)[0];
        Assert.Equal(4, list.Items.Count);
        _ = list.Handle; // Mono keeps a selection once the list has a handle
        // The third row is Christmas 2 on 25 December, which the saved list below lacks.
        list.Items[2].Selected = true;
        Click(page, "Remove selected");
        // Saving and then reading back through a new window shows what was stored.
        Call<object>(_form, "Save");
        var saved = Get<PriraLorSettings>(NewWindow(), "_s").Holidays.Select(h => $"{h.Key} {h.Name}");
        Assert.Equal(["2024-03-08 Women's Day", "2024-12-24 Christmas 1", "2024-12-26 Christmas 3"], saved);
    });

    [Fact]
    public void MonthGridSteppedAndRescoped() => OnUiThread(() =>
    {
        var page = Page("MonthGrid");
        var (grid, scope) = (Of<DataGridView>(page)[0], Of<ComboBox>(page)[0]);
        // The title label is found by its 12-point font, and the loop steps back from the month
        // the page opens on until the title reads March 2024.
        var title = Find<Label>(page, l => l.Font.Size == 12);
        while (title.Text != "March 2024") Click(page, "◀");
        Assert.Equal(["Week", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun"], grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
        // March 2024 begins on Friday 1, in week 9, and its days fill weeks 9 to 13.
        Assert.Equal([9, 10, 11, 12, 13], grid.Rows.Cast<DataGridViewRow>().Select(r => (int)r.Cells[0].Value));
        // In the second row, Friday 8 carries the holiday's name and its own back colour, and
        // Saturday 9 carries the weekend colour.
        var (holiday, saturday) = (grid.Rows[1].Cells[5], grid.Rows[1].Cells[6]);
        Assert.Equal(("8 Women's Day", "#FFECC8", "#EEF1F5"), (holiday.Value, ColorTranslator.ToHtml(holiday.Style.BackColor), ColorTranslator.ToHtml(saturday.Style.BackColor)));

        Click(page, "▶");
        Assert.Equal("April 2024", title.Text);
        // Index 3 selects Year scope, which is stored in settings, and gives one row per month.
        scope.SelectedIndex = 3;
        Assert.Equal(("2024", "Year", 12), (title.Text, _s.CalendarScope, grid.Rows.Count));
        Assert.Equal(("March", 20, 1), (grid.Rows[2].Cells[0].Value, grid.Rows[2].Cells[2].Value, grid.Rows[2].Cells[4].Value));
        Click(page, "Copy year planner");
        // March 2024 opens on a Friday, then two weekend days marked W, then weekdays by short
        // name, and the holiday on the 8th is marked H.
        Assert.Contains("\r\nMarch\tFr\tW\tW\tMo\tTu\tWe\tTh\tH\t", Clipboard.GetText());
        // Index 1 narrows the grid to a single week row.
        scope.SelectedIndex = 1;
        Assert.Equal(1, grid.Rows.Count);
        Assert.StartsWith("Week ", title.Text);
    });
}
