/*
 * Tests PercentMath, whose results carry labelled rows for display and, for some tools, typed
 * values too. Rows are fetched by label, so renaming a label breaks these tests. Inputs that would
 * make a divisor zero are expected to give null.
 */
using PriraLor.Core;
using static PriraLor.Tests.Given;

namespace PriraLor.Tests;

public class PercentTests
{
    [Fact]
    public void TipAndSplitAsTheWindowAsksShowsTotalShareAndTip()
    {
        // 87.45 at 15% is a tip of 13.1175 and a total of 100.5675; split three ways that is
        // 33.5225 each and 4.3725 of tip each, all shown rounded to cents.
        var rows = PercentMath.Tip(Num.Parse("87.45")!.Value, Num.Parse("15")!.Value, 3).Rows;

        Assert.Equal("100.57", Value(rows, "Total to pay"));
        Assert.Equal("13.12", Value(rows, "Tip at 15%"));
        Assert.Equal("33.52", Value(rows, "Each of 3 pays"));
        Assert.Equal("4.37", Value(rows, "Tip per person"));
    }

    /// <summary>
    /// RoundPersonUp lifts each share of 100.5675 / 3 to 34, so the total is 102, which is 1.4325
    /// over the exact total. RoundTotalUp lifts the total to 101 and then divides, giving 33.67
    /// each and an extra 0.4325.
    /// </summary>
    [Theory]
    [InlineData(PercentMath.SplitRounding.RoundPersonUp, "102", "34", "1.4325")]
    [InlineData(PercentMath.SplitRounding.RoundTotalUp, "101", "33.67", "0.4325")]
    public void TipRoundsTheWayTheSplitAsks(PercentMath.SplitRounding rounding, string total, string each, string extra)
    {
        var tip = PercentMath.Tip(D("87.45"), 15, 3, rounding);

        Assert.Equal(total, tip.Total.ToString());
        Assert.Equal(each, tip.PerPerson.ToString());
        Assert.Equal(extra, tip.RoundingAdjustment.ToString());
    }

    [Fact]
    public void SolveFindsTheMissingQuantityAndNoneWithoutABase()
    {
        // The argument passed as null is the one solved for: 15% of 200 is 30, 30 of 200 is 15%,
        // and 30 at 15% is 200. A zero base or a zero percent would divide by zero, so the result
        // is null.
        Assert.Equal(D("30"), PercentMath.Solve(PercentMath.SolveTarget.Result, 15, 200, null));
        Assert.Equal(D("15"), PercentMath.Solve(PercentMath.SolveTarget.Percent, null, 200, 30));
        Assert.Equal(D("200"), PercentMath.Solve(PercentMath.SolveTarget.Value, 15, null, 30));
        Assert.Null(PercentMath.Solve(PercentMath.SolveTarget.Percent, null, 0, 30));
        Assert.Null(PercentMath.Solve(PercentMath.SolveTarget.Value, 0, null, 30));
    }

    [Fact]
    public void ChangeGoesBothWaysAndReversesBoth()
    {
        // 1200 ± 15% gives 1380 and 1020; the values before such changes are 1200 / 1.15 and 1200
        // / 0.85. A -100% change would divide by zero.
        var rows = PercentMath.Change(1200, 15).Rows;

        Assert.Equal("1,380", Value(rows, "Increased by 15%"));
        Assert.Equal("1,020", Value(rows, "Decreased by 15%"));
        Assert.Equal("1,043.478261", Value(rows, "Before a 15% increase"));
        Assert.Equal("1,411.764706", Value(rows, "Before a 15% decrease"));
        Assert.Null(PercentMath.ReverseChange(50, -100));
    }

    [Fact]
    public void StackedDiscountsApplyToTheShrinkingPrice()
    {
        // The discounts compound: 250 × 0.8 = 200, then × 0.9 = 180. That is a 28% cut in all, 2
        // points short of adding 20 and 10.
        var rows = PercentMath.Discount(250, [20, 10]).Rows;

        Assert.Equal("180.00", Value(rows, "You pay"));
        Assert.Equal("70.00", Value(rows, "You save"));
        Assert.Equal("28%", Value(rows, "Effective discount"));
        Assert.Equal("gap of 2 pp", Value(rows, "Not the same as 30%"));
    }

    [Fact]
    public void TaxIsAddedToANetAndBackedOutOfAGross()
    {
        var added = PercentMath.TaxFromNet(100, 5).Rows;
        Assert.Equal("105.00", Value(added, "Gross (incl. tax)"));
        // A tax of 5 on a gross of 105 is 4.7619% of the gross, although it is 5% of the net.
        Assert.Equal("4.7619%", Value(added, "Tax as share of gross"));

        var backedOut = PercentMath.TaxFromGross(105, 5)!;
        Assert.Equal(D("100"), backedOut.Net);
        Assert.Equal(D("5"), backedOut.Tax);
        Assert.Null(PercentMath.TaxFromGross(105, -100));
    }

    [Fact]
    public void MarginAndMarkupMeasureOneProfitOnTwoBases()
    {
        // A profit of 40 is 40% of the price of 100 but 66.6667% of the cost of 60. PriceForMargin
        // is 60 / (1 − 0.4) = 100, and a 100% margin divides by zero; PriceForMarkup is 60 × 1.5 =
        // 90.
        var rows = PercentMath.Margin(60, 100).Rows;

        Assert.Equal("40.00", Value(rows, "Profit"));
        Assert.Equal(ResultRow.Tones.Positive, Row(rows, "Profit").Tone);
        Assert.Equal("40%", Value(rows, "Margin"));
        Assert.Equal("66.6667%", Value(rows, "Markup"));
        Assert.Equal("26.6667 pp", Value(rows, "Margin and markup differ by"));
        Assert.Equal(D("100"), PercentMath.PriceForMargin(60, 40));
        Assert.Null(PercentMath.PriceForMargin(60, 100));
        Assert.Equal(D("90"), PercentMath.PriceForMarkup(60, 50));
    }

    [Fact]
    public void GrowthGivesTheCompoundRateOnlyFromAPositiveStart()
    {
        // Doubling over 5 periods is a 100% change and a rate of 2^(1/5) − 1 per period,
        // 14.8698355%.
        var doubled = PercentMath.Growth(100, 200, 5);
        Assert.Equal(D("100"), doubled.TotalChange);
        Assert.Equal(D("14.8698355"), doubled.Cagr);
        Assert.Equal("5 periods", Value(doubled.Rows, "Doubles every"));

        // Going from -50 to 100 is a change of 150, which is 300% of the size of the start; there
        // is no compound rate from a start that is not positive.
        var fromDebt = PercentMath.Growth(-50, 100, 2);
        Assert.Equal(D("300"), fromDebt.TotalChange);
        Assert.Null(fromDebt.Cagr);
    }

    [Fact]
    public void CompoundStepsDoNotAddUp()
    {
        // +10% then -10% gives 110 then 99, a 1% loss, although the steps add up to 0%.
        var result = PercentMath.Compound(100, [10, -10]);

        Assert.Equal(new[] { D("110"), D("99") }, result.Running);
        Assert.Equal("-1%", Value(result.Rows, "Cumulative change"));
        Assert.Equal(ResultRow.Tones.Negative, Row(result.Rows, "Cumulative change").Tone);
        Assert.Equal("0%", Value(result.Rows, "Adding the steps up gives"));
    }

    [Fact]
    public void ToleranceJudgesThePercentErrorAndHasNoneForAZeroExpectation()
    {
        // 98 against an expected 100 is a 2% error and a -2 deviation, which is within ±5%; 90 is
        // 10% off and fails.
        var rows = PercentMath.Tolerance(100, 98, 5).Rows;
        Assert.Equal("2%", Value(rows, "Percent error"));
        Assert.Equal("-2", Value(rows, "Signed deviation"));
        Assert.Equal("PASS", Value(rows, "Against ±5% tolerance"));
        Assert.Equal("FAIL", Value(PercentMath.Tolerance(100, 90, 5).Rows, "Against ±5% tolerance"));

        // An expected value of zero has no percent error, so a dash is shown, and with no
        // tolerance given, WithinTolerance is null.
        var zero = PercentMath.Tolerance(0, 1, null);
        Assert.Equal("—", Value(zero.Rows, "Percent error"));
        Assert.Null(zero.WithinTolerance);
    }

    [Fact]
    public void RelationshipReadsBothWaysRound()
    {
        // From 50 to 75 is +50%, and back is -25 / 75 = -33.3333%. The percentage difference
        // divides 25 by the mean of 62.5, giving 40%. A of zero makes the change undefined.
        var rows = new PercentMath.Relationship(50, 75).Rows;

        Assert.Equal("+50%", Value(rows, "Change A → B"));
        Assert.Equal("increase — B is 150% of A", Row(rows, "Change A → B").SummaryText);
        Assert.Equal("-33.3333%", Value(rows, "Change B → A"));
        Assert.Equal("40%", Value(rows, "Percentage difference"));
        Assert.Equal("66.6667%", Value(rows, "A is this much of B"));
        Assert.Equal("1 : 1.5", Value(rows, "Ratio A : B"));
        Assert.Equal("undefined", Value(new PercentMath.Relationship(0, 5).Rows, "Change A → B"));
    }
}
