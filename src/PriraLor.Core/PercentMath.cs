namespace PriraLor.Core;

/// <summary>
/// Ratio arithmetic: the usual five (solve-any-of-three, change, discount, tax,
/// size/base) plus tip split, margin and markup, start-to-end growth, compounded steps,
/// tolerance, and a "X is what % of Y" relationship panel. All of it keeps the decimal
/// types intact - a half-cent tax line, a fractional per-person tip, a thirty-second gear
/// ratio.
/// </summary>
public static class PercentMath
{
    /// <summary>
    /// Which of the three quantities the Solve-for selector asks for. Constant between the
    /// View half (radio buttons) and the Domain half (switch), so it lives here.
    /// </summary>
    public enum SolveTarget { Result, Percent, Value }

    /// <summary>
    /// How result = percent % of value is rearranged, each solved for the quantity NOT built
    /// from the first two inputs: Result = Value * Percent / 100, Percent = Result * 100 /
    /// Value, Value = Result * 100 / Percent. Null if the two given inputs can't meet - no
    /// value to base the percentage on (Percent = Result / 0), no percentage (Value = Result /
    /// 0), or a percentage of zero when asked for the value back (Value = Result * 100 / 0).
    /// </summary>
    public static Dec? Solve(SolveTarget target, Dec? percent, Dec? value, Dec? result) =>
        target switch
        {
            SolveTarget.Result => percent is { } p && value is { } v ? Num.Divide(p * v, Dec.Hundred) : null,
            SolveTarget.Percent => value is { } v && result is { } r ? Num.Divide(r * Dec.Hundred, v) : null,
            _ => percent is { } p && result is { } r && !p.IsZero ? Num.Divide(r * Dec.Hundred, p) : null,
        };

    /// <summary>
    /// Example: 200 at 15 gives 230. A negative percent lowers the value, and -100 gives zero.
    /// </summary>
    public static Dec ApplyChange(Dec value, Dec percent) => value + value * percent / Dec.Hundred;

    /// <summary>
    /// The inverse of ApplyChange: the original value whose <paramref name="percent"/>
    /// increase lands on <paramref name="final"/>, final / (1 + percent/100). Null when
    /// percent is -100.
    /// </summary>
    public static Dec? ReverseChange(Dec final, Dec percent)
    {
        // Example: a final of 230 at 15 gives 230 / 1.15 = 200. A null quotient counts as zero,
        // leaving a denominator of one.
        var denominator = Dec.One + (Num.Divide(percent, Dec.Hundred) ?? Dec.Zero);
        return denominator.IsZero ? null : Num.Divide(final, denominator);
    }

    public static ChangeResult Change(Dec value, Dec percent)
    {
        // One delta serves both directions, so Increased and Decreased sit the same distance
        // either side of value. Example: 80 at 25 gives a delta of 20, so 100 and 60.
        var delta = value * percent / Dec.Hundred;
        return new(value, percent, value + delta, value - delta, delta);
    }

    public static DiscountResult Discount(Dec original, IReadOnlyList<Dec> percents)
    {
        var remaining = original;
        // Each discount applies to what the previous one left. Example: 100 with 20 then 10 gives
        // 80, then 72. That saves 28, an effective 28%, not 30.
        foreach (var percent in percents)
            remaining -= remaining * percent / Dec.Hundred;
        var saved = original - remaining;
        // A zero original reports a 0% effective discount instead of dividing by zero.
        return new(original, percents, remaining, saved,
            original.IsZero ? Dec.Zero : Num.Divide(saved * Dec.Hundred, original) ?? Dec.Zero);
    }

    public static TaxResult TaxFromNet(Dec net, Dec rate)
    {
        var tax = net * rate / Dec.Hundred;
        return new(net, tax, net + tax, rate);
    }

    public static TaxResult? TaxFromGross(Dec gross, Dec rate)
    {
        // Net = gross / (1 + rate/100). Example: a gross of 119 at 19 gives a net of 100 and tax
        // of 19. A rate of -100 zeroes the denominator and returns null.
        if (Num.Divide(rate, Dec.Hundred) is not { } r) return null;
        var denominator = Dec.One + r;
        if (denominator.IsZero || Num.Divide(gross, denominator) is not { } net) return null;
        return new(net, gross - net, gross, rate);
    }

    // ---------- Tip split ----------------------------------------------------

    /// <summary>
    /// Tip on top of a bill (the same ratio as SolveTarget.Result, re-framed the way people
    /// actually ask: percent ON the bill, a total that gets paid, and one person's share of
    /// it). <paramref name="rounding"/> controls how the division by <paramref name="people"/>
    /// lands: an exact split to the cent, a ROUND-UP at person granularity, or the
    /// total-level round-up - the whole group pays a whole number, and each person's share
    /// is that total split to the cent.
    /// </summary>
    public enum SplitRounding { Exact, RoundPersonUp, RoundTotalUp }

    public static string Title(this SplitRounding r) => r switch
    {
        SplitRounding.Exact => "Exact",
        SplitRounding.RoundPersonUp => "Round each person up",
        _ => "Round total up",
    };

    public static TipResult Tip(Dec bill, Dec rate, int people, SplitRounding rounding = SplitRounding.Exact)
    {
        // A people count of zero or below is treated as one. The split then never divides by zero,
        // and the result reports the clamped count.
        var n = Math.Max(1, people);
        var tip = bill * rate / Dec.Hundred;
        var total = bill + tip;

        var perPerson = Num.Divide(total, n) ?? Dec.Zero;
        switch (rounding)
        {
            case SplitRounding.Exact:
                perPerson = Num.Round(perPerson, 2);
                total = Num.Round(total, 2);                          // cents are the finest a restaurant check goes
                break;
            case SplitRounding.RoundPersonUp:
                // Each share is rounded up to a whole unit and the total is rebuilt from it.
                // Example: a bill of 100 at 15% for 3 people gives a total of 115. The share 38.33
                // becomes 39, so the total is 117, the paid tip is 17 and the adjustment is 2.
                perPerson = Num.Round(perPerson, 0, Dec.Rounding.Up);
                total = perPerson * n;                                // the group overpays by whatever the round-ups cost
                break;
            default:
                // Example: a bill of 100 at 15.4% for 3 people gives a total of 115.40, which
                // becomes 116. Each share is then 38.67.
                total = Num.Round(total, 0, Dec.Rounding.Up);         // the group pays a whole number...
                perPerson = Num.Round(Num.Divide(total, n) ?? Dec.Zero, 2);  // ...and an exact per-person is whatever that is
                break;
        }
        // The paid tip comes from the total after rounding, so it includes any round-up. The last
        // argument records how far it sits from the exact tip. That can be nonzero in Exact mode
        // too, when the exact tip has fractions of a cent.
        var paidTip = total - bill;
        var perPersonTip = Num.Round(Num.Divide(paidTip, n) ?? Dec.Zero, 2);
        return new(bill, rate, paidTip, total, n, perPerson, perPersonTip, paidTip - tip);
    }

    // ---------- Margin and markup -------------------------------------------

    public static MarginResult Margin(Dec cost, Dec price)
    {
        // Example: cost 100 and price 150 give a profit of 50, a margin of 33.33% and a markup of
        // 50%. Either ratio can come back null, and the rows then show a dash.
        var profit = price - cost;
        // Same profit, two different yardsticks: the classic misconception
        // (a 50% markup is a 33.33% margin). Both shown with what "profit"
        // is on each base, because the same number now carries two different meanings.
        return new(cost, price, profit,
            Num.Divide(profit * Dec.Hundred, price), Num.Divide(profit * Dec.Hundred, cost));
    }

    /// <summary>
    /// The selling price that gives a target margin: price = cost / (1 - margin/100). Null
    /// if the margin is 100 (no price, infinite, covers any cost).
    /// </summary>
    public static Dec? PriceForMargin(Dec cost, Dec margin)
    {
        // Example: a cost of 60 at a 40% margin gives 60 / 0.6 = 100. A margin of exactly 100
        // zeroes the denominator and returns null.
        var denom = Dec.One - (Num.Divide(margin, Dec.Hundred) ?? Dec.Zero);
        return denom.IsZero ? null : Num.Divide(cost, denom);
    }

    /// <summary>
    /// Example: a cost of 60 with a 50% markup gives 90, which is a margin of only 33.33%.
    /// </summary>
    public static Dec PriceForMarkup(Dec cost, Dec markup) => cost + cost * markup / Dec.Hundred;

    // ---------- Growth / compounding periods --------------------------------

    /// <summary>
    /// From a start figure, an end figure, and a number of periods: the one-step-removed
    /// inversions of Compound. Total change is (end - start) * 100 / |start|; per-period
    /// growth is the compound rate that turns one into the other over exactly that many
    /// steps; doubling time is shown when that rate is real growth.
    /// </summary>
    public static GrowthResult Growth(Dec start, Dec end, Dec periods)
    {
        // Dividing by |start| makes the sign follow the direction of movement even for a negative
        // start. Example: -50 to -25 is +50%.
        var totalChange = Num.Divide((end - start) * Dec.Hundred, Num.Abs(start));
        Dec? cagr = null, doubling = null;
        // Compound growth needs a positive base, and a positive result at every step (a
        // geometric series through zero or a sign flip is not a rate anyone quotes).
        if (start > Dec.Zero && end > Dec.Zero && periods > Dec.Zero
            && Num.Divide(end, start) is { } ratio)
        {
            // The per-period factor is ratio^(1/periods), with the exponent taken as a double.
            // Example: 100 to 121 over 2 periods gives a ratio of 1.21 and a factor of 1.1. Cagr
            // is then 10, and doubling is log 2 / log 1.1, about 7.27 periods.
            var perPeriod = Num.Power(ratio, 1.0 / Num.Double(periods));
            cagr = perPeriod is { } p ? Num.Round((p - Dec.One) * Dec.Hundred, 8) : null;
            // double = log(2) / log(growth): only meaningful for real growth, a per-period
            // factor above one.
            if (perPeriod is { } r0 && Num.Double(r0) is var rd && rd > 1.0
                && Num.FromDouble(Math.Log(2) / Math.Log(rd)) is { } t)
                doubling = Num.Round(t, 6);
        }
        return new(start, end, periods, totalChange, cagr, doubling);
    }

    /// <summary>
    /// Consecutive percent changes applied in order, so each step is a percentage of what
    /// the previous step left rather than of the original - the percent-of-a-percent trap,
    /// shown step by step. Also shows what the running steps would have read as if you'd
    /// just summed them, which is the part people actually get wrong.
    /// </summary>
    public static CompoundResult Compound(Dec start, IReadOnlyList<Dec> steps)
    {
        var running = new List<Dec>();
        var x = start;
        foreach (var step in steps)
        {
            x += x * step / Dec.Hundred;
            running.Add(x);
        }
        // Measured against |start|, as in Growth. Example: 100 with +10 then -10 runs 110, then
        // 99. The cumulative change is -1%, while the naive sum is 0.
        var cumulative = Num.Divide((x - start) * Dec.Hundred, Num.Abs(start));
        return new(start, steps, running, x, cumulative, steps.Aggregate(Dec.Zero, (s, d) => s + d));
    }

    /// <summary>
    /// Percent error: how far a measured value is from the expected one, as a percentage of
    /// the expected value - the lab write-up's standard acceptance test. Absolute error and
    /// the signed deviation are always shown; the pass/fail is null when no tolerance is
    /// given. Null percent error only when expected is zero, the one case percent error is
    /// undefined.
    /// </summary>
    public static ToleranceResult Tolerance(Dec expected, Dec measured, Dec? tolerance)
    {
        var absolute = Num.Abs(measured - expected);
        // Tolerance is in percent units and the pass test is inclusive, so a 2% error against a ±2
        // tolerance passes. Example: expected 9.81 and measured 9.6 give an absolute error of 0.21
        // and about 2.14%.
        var percent = Num.Divide(absolute * Dec.Hundred, Num.Abs(expected));
        return new(expected, measured, absolute, percent,
            tolerance is { } t && percent is { } p ? p <= t : null, tolerance);
    }

    /// <summary>
    /// "A is what percent of B" read both ways round, plus the symmetric percentage
    /// difference (over the mean) and how A and B relate as a ratio.
    /// </summary>
    public sealed class Relationship(Dec a, Dec b)
    {
        public Dec A { get; } = a;
        public Dec B { get; } = b;

        public Dec? AOfB => Num.Divide(A * Dec.Hundred, B);
        public Dec? BOfA => Num.Divide(B * Dec.Hundred, A);
        /// <summary>How much B is bigger (or smaller, if negative) than A, as a percent of A.</summary>
        public Dec? ChangeAToB => Num.Divide((B - A) * Dec.Hundred, Num.Abs(A));
        /// <summary>How much A is bigger (or smaller, if negative) than B, as a percent of B.</summary>
        public Dec? ChangeBToA => Num.Divide((A - B) * Dec.Hundred, Num.Abs(B));
        /// <summary>{|A - B| / |mean(A,B)|} * 100 - the no-favourite symmetric difference.</summary>
        public Dec? SymmetricDifference =>
            Num.Divide(A + B, 2) is { } mean && !mean.IsZero
                ? Num.Divide(Num.Abs(A - B) * Dec.Hundred, Num.Abs(mean))
                : null;
        /// <summary>B - A, the raw gap (percentage points when both inputs are percentages).</summary>
        public Dec AbsoluteDifference => B - A;
        /// <summary>B - A, read as percentage points when both inputs are percentages.</summary>
        public Dec PercentagePoints => B - A;
        /// <summary>B / A as a factor; null when A is zero.</summary>
        public Dec? Multiplier => Num.Divide(B, A);
        /// <summary>The arithmetic mean of A and B.</summary>
        public Dec? Mean => Num.Divide(A + B, 2);

        public IReadOnlyList<ResultRow> Rows
        {
            get
            {
                var rows = new List<ResultRow>();
                if (ChangeAToB is { } ab)
                    rows.Add(ResultRow.Signed("Change A → B", Num.Percent(ab, 4, true), ab,
                        BOfA is { } share ? $"{(ab >= Dec.Zero ? "increase" : "decrease")} — B is {Num.Percent(share)} of A" : ab >= Dec.Zero ? "increase" : "decrease",
                        ResultRow.Weights.Headline));
                else rows.Add(new("Change A → B", "undefined", "A is zero", ResultRow.Weights.Headline));
                // Omitted when A = -B, the one case with a zero mean. Example: A 40, B 60 gives a
                // mean of 50 and a difference of 40%.
                if (SymmetricDifference is { } sd)
                    rows.Add(new("Percentage difference", Num.Percent(sd), "relative to the mean of A and B", ResultRow.Weights.Headline));
                rows.Add(ResultRow.Signed("Absolute difference (B − A)", Num.String(AbsoluteDifference), AbsoluteDifference, null, ResultRow.Weights.Primary));
                if (AOfB is { } aob) rows.Add(new("A is this much of B", Num.Percent(aob), null, ResultRow.Weights.Primary));
                if (BOfA is { } bofa) rows.Add(new("B is this much of A", Num.Percent(bofa), null, ResultRow.Weights.Primary));
                if (ChangeBToA is { } ba)
                    rows.Add(ResultRow.Signed("Change B → A", Num.Percent(ba, 4, true), ba, "the reverse trip is not the same number", ResultRow.Weights.Detail));
                // Both rows come from B / A, so they appear or drop out together. Example: A 4, B
                // 10 gives ×2.5 and 1 : 2.5.
                if (Multiplier is { } m)
                {
                    rows.Add(new("B ÷ A", $"×{Num.String(m)}", null, ResultRow.Weights.Detail));
                    rows.Add(new("Ratio A : B", $"1 : {Num.String(m)}", null, ResultRow.Weights.Detail));
                }
                rows.Add(new("If A and B are percentages", $"{Num.String(PercentagePoints)} pp", "percentage-point difference", ResultRow.Weights.Detail));
                if (Mean is { } mean) rows.Add(new("Mean of A and B", Num.String(mean), null, ResultRow.Weights.Detail));
                return rows;
            }
        }
    }

    /// <summary>
    /// How far a measured value is from the expected one - the lab write-up's standard
    /// PercentError, with the absolute error, the signed deviation and, when a tolerance
    /// is given, a pass/fail row.
    /// </summary>
    public sealed record ToleranceResult(
        Dec Expected, Dec Measured, Dec AbsoluteError,
        Dec? PercentError, bool? WithinTolerance, Dec? Tolerance)
    {
        public IReadOnlyList<ResultRow> Rows
        {
            get
            {
                var rows = new List<ResultRow>();
                rows.Add(new("Percent error", PercentError is { } p ? Num.Percent(p, 6) : "—",
                    "|measured − expected| ÷ |expected|", ResultRow.Weights.Headline));
                rows.Add(new("Absolute error", Num.String(AbsoluteError, 6), null, ResultRow.Weights.Primary));
                rows.Add(ResultRow.Signed("Signed deviation", Num.String(Measured - Expected, 6),
                    Measured - Expected, Measured >= Expected ? "over" : "under",
                    ResultRow.Weights.Primary));
                // WithinTolerance is null whenever the percent error is. A zero expected value
                // therefore shows no pass/fail row, even when a tolerance is given.
                if (Tolerance is { } t && WithinTolerance is { } ok)
                    rows.Add(new($"Against ±{Num.Percent(t)} tolerance", ok ? "PASS" : "FAIL",
                        null, ResultRow.Weights.Headline, ok ? ResultRow.Tones.Up : ResultRow.Tones.Down));
                return rows;
            }
        }
    }

    public sealed record GrowthResult(
        Dec Start, Dec End, Dec Periods,
        Dec? TotalChange, Dec? Cagr, Dec? DoublingPeriods)
    {
        public IReadOnlyList<ResultRow> Rows
        {
            get
            {
                var rows = new List<ResultRow>();
                if (Cagr is { } g) rows.Add(ResultRow.Signed("Growth per period", Num.Percent(g, 4, true), g, "compound rate", ResultRow.Weights.Headline));
                if (TotalChange is { } t) rows.Add(ResultRow.Signed("Total change", Num.Percent(t, 4, true), t, null, ResultRow.Weights.Headline));
                rows.Add(new("Start → End", $"{Num.String(Start)} → {Num.String(End)}", null, ResultRow.Weights.Primary));
                rows.Add(new("Over", $"{Num.String(Periods)} periods", null, ResultRow.Weights.Detail));
                if (DoublingPeriods is { } d) rows.Add(new("Doubles every", $"{Num.String(d, 2)} periods", "at this compound rate", ResultRow.Weights.Detail));
                return rows;
            }
        }
    }

    public sealed record CompoundResult(
        Dec Start, IReadOnlyList<Dec> Steps, IReadOnlyList<Dec> Running, Dec End,
        Dec? CumulativePercent, Dec NaiveSum)
    {
        public IReadOnlyList<ResultRow> Rows
        {
            get
            {
                var rows = new List<ResultRow> { new("Final value", Num.String(End), null, ResultRow.Weights.Headline) };
                if (CumulativePercent is { } c)
                {
                    rows.Add(ResultRow.Signed("Cumulative change", Num.Percent(c, 4, true), c, null, ResultRow.Weights.Headline));
                    // The gap is the naive sum minus the compounded change, in percentage points:
                    // 0 minus -1 reads 1 pp.
                    rows.Add(new("Adding the steps up gives", Num.Percent(NaiveSum, 4, true), $"off by {Num.String(NaiveSum - c, 4)} pp — percentages compound, they don't add", ResultRow.Weights.Detail));
                }
                // Compound adds one running value per step, so Running and Steps index together.
                for (var i = 0; i < Running.Count; i++)
                    rows.Add(new($"After step {i + 1} ({Num.Percent(Steps[i], 4, true)})", Num.String(Running[i]), null, ResultRow.Weights.Detail));
                return rows;
            }
        }
    }

    public sealed record ChangeResult(Dec Original, Dec Percent, Dec Increased, Dec Decreased, Dec Delta)
    {
        /// <summary>
        /// The two reverse rows treat Original as the value after the change. Example: for 80 at
        /// 20, it was 66.67 before a 20% increase and 100 before a 20% decrease. A 100% decrease
        /// has no reverse and shows a dash.
        /// </summary>
        public IReadOnlyList<ResultRow> Rows => new[]
        {
            new ResultRow($"Increased by {Num.Percent(Percent)}", Num.String(Increased), $"+{Num.String(Delta)}", ResultRow.Weights.Headline, ResultRow.Tones.Up),
            new ResultRow($"Decreased by {Num.Percent(Percent)}", Num.String(Decreased), $"−{Num.String(Delta)}", ResultRow.Weights.Headline, ResultRow.Tones.Down),
            new ResultRow("Amount of the change", Num.String(Delta), null, ResultRow.Weights.Primary),
            new ResultRow($"Before a {Num.Percent(Percent)} increase", ReverseChange(Original, Percent) is { } before ? Num.String(before) : "—", "reverse: original was this before the rise", ResultRow.Weights.Detail),
            new ResultRow($"Before a {Num.Percent(Percent)} decrease", ReverseChange(Original, -Percent) is { } afterUndo ? Num.String(afterUndo) : "—", "reverse: original was this before the drop", ResultRow.Weights.Detail),
        };
    }

    public sealed record DiscountResult(Dec Original, IReadOnlyList<Dec> Discounts, Dec FinalPrice, Dec Saved, Dec EffectivePercent)
    {
        public IReadOnlyList<ResultRow> Rows
        {
            get
            {
                var rows = new List<ResultRow>
                {
                    new("You pay", Num.Money(FinalPrice), null, ResultRow.Weights.Headline),
                    new("You save", Num.Money(Saved), null, ResultRow.Weights.Headline),
                    new("Effective discount", Num.Percent(EffectivePercent), null, ResultRow.Weights.Primary),
                    new("Original price", Num.Money(Original), null, ResultRow.Weights.Detail),
                };
                // The naive-sum comparison only means something once discounts stack. A single
                // discount equals its own effective rate.
                if (Discounts.Count > 1)
                {
                    var naive = Discounts.Aggregate(Dec.Zero, (s, d) => s + d);
                    rows.Add(new("Stacked discounts", string.Join(" then ", Discounts.Select(d => $"{Num.String(d)}%")), null, ResultRow.Weights.Primary));
                    rows.Add(new("Not the same as " + Num.Percent(naive), $"gap of {Num.String(naive - EffectivePercent, 4)} pp", "stacked discounts apply to a shrinking base", ResultRow.Weights.Detail));
                }
                rows.Add(new("You pay this share of list", Num.Percent(Dec.Hundred - EffectivePercent), null, ResultRow.Weights.Detail));
                return rows;
            }
        }
    }

    public sealed record TaxResult(Dec Net, Dec Tax, Dec Gross, Dec Rate)
    {
        public IReadOnlyList<ResultRow> Rows
        {
            get
            {
                var rows = new List<ResultRow>
                {
                    new("Gross (incl. tax)", Num.Money(Gross), null, ResultRow.Weights.Headline),
                    new($"Tax at {Num.Percent(Rate)}", Num.Money(Tax), null, ResultRow.Weights.Headline),
                    new("Net (excl. tax)", Num.Money(Net), null, ResultRow.Weights.Primary),
                    new("Tax as share of gross", Gross.IsZero ? "—" : Num.Percent(Num.Divide(Tax * Dec.Hundred, Gross) ?? Dec.Zero), null, ResultRow.Weights.Detail),
                };
                return rows;
            }
        }
    }

    public sealed record TipResult(
        Dec Bill, Dec TipRate, Dec Tip, Dec Total, int People, Dec PerPerson, Dec PerPersonTip, Dec RoundingAdjustment)
    {
        public IReadOnlyList<ResultRow> Rows
        {
            get
            {
                var rows = new List<ResultRow>
                {
                    new("Total to pay", Num.Money(Total), null, ResultRow.Weights.Headline),
                    new($"Tip at {Num.Percent(TipRate)}", Num.Money(Tip), null, ResultRow.Weights.Headline),
                };
                // With one person the per-person rows would repeat the totals, so they are left
                // out.
                if (People > 1)
                {
                    rows.Add(new($"Each of {People} pays", Num.Money(PerPerson), null, ResultRow.Weights.Headline));
                    rows.Add(new("Tip per person", Num.Money(PerPersonTip), null, ResultRow.Weights.Primary));
                }
                rows.Add(new("Bill before tip", Num.Money(Bill), null, ResultRow.Weights.Detail));
                if (!RoundingAdjustment.IsZero)
                    rows.Add(new("Rounded up by", Num.Money(RoundingAdjustment), "extra on top of the exact tip", ResultRow.Weights.Detail));
                return rows;
            }
        }
    }

    public sealed record MarginResult(Dec Cost, Dec Price, Dec Profit, Dec? Margin, Dec? Markup)
    {
        public IReadOnlyList<ResultRow> Rows
        {
            get
            {
                var rows = new List<ResultRow>
                {
                    ResultRow.Signed("Profit", Num.Money(Profit), Profit, null, ResultRow.Weights.Headline),
                    new("Margin", Margin is { } m ? Num.Percent(m) : "—", "profit ÷ selling price", ResultRow.Weights.Headline),
                    new("Markup", Markup is { } mk ? Num.Percent(mk) : "—", "profit ÷ cost", ResultRow.Weights.Headline),
                    new("Cost", Num.Money(Cost), null, ResultRow.Weights.Detail),
                    new("Selling price", Num.Money(Price), null, ResultRow.Weights.Detail),
                };
                // Shown only when both ratios exist and differ. With zero profit both are 0 and
                // the row is skipped.
                if (Margin is { } mm && Markup is { } mk2 && mm != mk2)
                    rows.Add(new("Margin and markup differ by", Num.String(mk2 - mm, 4) + " pp", "the same profit, measured against different bases", ResultRow.Weights.Detail));
                // Price ÷ cost equals 1 + markup/100. Example: cost 100 and price 150 give ×1.5.
                if (!Cost.IsZero && Num.Divide(Price, Cost) is { } factor)
                    rows.Add(new("Price ÷ cost", $"×{Num.String(factor)}", null, ResultRow.Weights.Detail));
                return rows;
            }
        }
    }
}
