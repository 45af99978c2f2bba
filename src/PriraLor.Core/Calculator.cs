using System.Text;

namespace PriraLor.Core;

/// <summary>
/// A small calculator that behaves like a classic pocket calculator: chained arithmetic
/// done left to right, a repeatable equals key, independent memory, and a roll of
/// finished calculations.
/// 
/// "2 + 3 =" gives 5, and a further "=" repeats the last operation, so "2 + 2 = ="
/// goes on adding two each time. Percent is "the part is out of this amount": with 30
/// typed, "+ 11 %" shows 3.3, 11% of 30, and "=" then gives 33.3.
/// </summary>
public sealed class Calculator
{
    public const string DivideByZero = "Cannot divide by zero";
    /// <summary>
    /// Only digits count; the sign and the point do not use up the fifteen.
    /// </summary>
    public const int MaxDigits = 15;
    public const int DisplayPlaces = 10;
    public const int TapeLimit = 40;

    private Dec _current = Dec.Zero;
    private string _typed = "";
    private Dec? _stored;
    private Operation? _pending;
    /// <summary>
    /// True when the next digit starts a new figure instead of extending the one shown.
    /// </summary>
    private bool _startNewEntry = true;
    private string _expressionSoFar = "";
    private Operation? _repeatOperation;
    private Dec? _repeatOperand;

    private readonly List<TapeEntry> _tape = [];
    /// <summary>
    /// Never reset, not even by ClearTape, so tape ids are never reused.
    /// </summary>
    private int _tapeCounter;

    public enum Operation { Add, Subtract, Multiply, Divide }

    /// <summary>A line of the roll (tape): the expression and its result.</summary>
    public sealed record TapeEntry(int Id, string Expression, Dec Result)
    {
        public string ResultText => Format(Result);
    }

    /// <summary>The sign printed for an operation.</summary>
    public static string Symbol(Operation op) => op switch
    {
        Operation.Add => "+",
        Operation.Subtract => "\u2212",
        Operation.Multiply => "\u00d7",
        _ => "\u00f7",
    };

    /// The message of the error the last step ended in, or null when there is none.
    public string? Error { get; private set; }

    /// True while there is something in the memory.
    public bool HasMemory => !Memory.IsZero;

    /// The roll of finished calculations, newest first.
    public IReadOnlyList<TapeEntry> Tape => _tape;

    /// The number being worked on: the figure being typed, otherwise the current number.
    public Dec Value => _typed.Length > 0 ? Num.Parse(_typed) ?? Dec.Zero : _current;

    /// The top line, as it is shown: the error message, the figure being typed,
    /// otherwise the number itself.
    public string Display => Error ?? (_typed.Length > 0 ? FormatTyped(_typed) : Format(_current));

    /// The line under the number: the pending operation with its first operand.
    public string Expression
    {
        get
        {
            // The line under the number is blank while an error is shown.
            if (Error is not null) return "";
            if (_stored is { } stored && _pending is { } op)
                return Format(stored) + " " + Symbol(op);
            return _expressionSoFar;
        }
    }

    /// A flag set when the calculation has ended in an error.
    public bool HasError => Error is not null;

    // The memory used by MC, M+, M− and MR.
    public Dec Memory { get; private set; } = Dec.Zero;

    // ---------------------------------------------------------------------
    // Digits and the fraction point

    /// Types a digit; an error is cleared first.
    public void Digit(int d)
    {
        if (d < 0 || d > 9) return;
        if (Error is not null) ClearAll();
        // After an operator, equals or C, a digit starts a fresh figure.
        if (_startNewEntry)
        {
            _typed = "";
            _startNewEntry = false;
        }
        // A lone leading zero is replaced: "0" then 5 gives "5", and "-0" then 5 gives "-5".
        if (_typed == "0") _typed = "";
        if (_typed == "-0") _typed = "-";
        // A digit past the fifteenth is dropped.
        if (_typed.Count(char.IsAsciiDigit) >= MaxDigits) return;
        _typed += (char)('0' + d);
    }

    /// The decimal point.
    public void DecimalPoint()
    {
        if (Error is not null) ClearAll();
        if (_startNewEntry)
        {
            _typed = "0";
            _startNewEntry = false;
        }
        // A point on an empty figure or a lone minus gives "0." or "-0.".
        if (_typed.Length == 0) _typed = "0";
        if (_typed == "-") _typed = "-0";
        if (_typed.Contains('.')) return;
        _typed += ".";
    }

    /// The sign key: turns the number shown between positive and negative.
    public void ToggleSign()
    {
        if (Error is not null) return;
        // With nothing typed, the sign of the current result is flipped instead.
        if (_typed.Length == 0)
        {
            _current = -_current;
            return;
        }
        if (_typed.StartsWith('-'))
            _typed = _typed[1..];
        else
            _typed = "-" + _typed;
    }

    /// Takes off the last character of the number being typed.
    public void Backspace()
    {
        if (Error is not null)
        {
            ClearAll();
            return;
        }
        // With nothing typed, the result is cleared to zero.
        if (_typed.Length == 0)
        {
            _current = Dec.Zero;
            _startNewEntry = true;
            return;
        }
        _typed = _typed[..^1];
        // Removing the last digit, or leaving a lone minus, brings the figure back to zero.
        if (_typed == "-" || _typed.Length == 0)
        {
            _typed = "";
            _current = Dec.Zero;
            _startNewEntry = false;
        }
    }

    /// <summary>CE key: clears the figure being typed.</summary>
    public void ClearEntry()
    {
        _typed = "";
        _current = Dec.Zero;
        Error = null;
        // The chain is kept: "2 + 5 CE 3 =" gives 5.
        _startNewEntry = false;
    }

    /// <summary>C key: clears the figure, the chain and the next-typed state.</summary>
    public void ClearAll()
    {
        _current = Dec.Zero;
        _typed = "";
        _stored = null;
        _pending = null;
        _repeatOperation = null;
        _repeatOperand = null;
        Error = null;
        _startNewEntry = true;
        _expressionSoFar = "";
    }

    /// Clears the roll of finished calculations.
    public void ClearTape() => _tape.Clear();

    // ---------------------------------------------------------------------
    // The four operations, a chain done left to right

    /// Every press uses the number being worked on by the operation pressed before, so
    /// chains like 2+3+4 give 9, and the result of a calculation goes on into the next
    /// one (continue working).
    public void Press(Operation op)
    {
        if (Error is not null) return;
        // Two operators in a row only replace the pending one, so "2 + × 3 =" gives 6.
        if (_pending is not null && !_startNewEntry)
        {
            // "2 + 3 +" records 2 + 3 = 5, which becomes the first operand of the next step.
            PerformPending(Value);
            if (Error is not null) return;
        }
        else
        {
            _stored = Value;
        }
        // While the next operand is awaited, the display shows the first operand.
        _current = _stored ?? Value;
        _pending = op;
        _typed = "";
        _startNewEntry = true;
    }

    /// The equals key. With a pending operation it settles it and keeps the pair
    /// so that a second "=" repeats it. With nothing pending it repeats the last
    /// calculation. An error stops it; afterwards C clears it.
    public void PressEquals()
    {
        if (Error is not null) return;
        if (_pending is { } op && _stored is { } first)
        {
            Dec rhs = Value;
            string expression = $"{Format(first)} {Symbol(op)} {Format(rhs)}";
            if (Apply(first, op, rhs) is { } result)
                _current = result;
            else
            {
                Error = DivideByZero;
                _typed = "";
                return;
            }
            // Keeping the operation and right operand makes "2 + 2 = =" give 4, then 6.
            _repeatOperation = op;
            _repeatOperand = rhs;
            _pending = null;
            _stored = null;
            Record(expression, result);
        }
        else if (_repeatOperation is { } repeat && _repeatOperand is { } again)
        {
            // The repeat applies to the number shown, so typing 10 and pressing "=" after "2 + 2
            // =" gives 12.
            Dec before = Value;
            string expression = $"{Format(before)} {Symbol(repeat)} {Format(again)}";
            if (Apply(before, repeat, again) is { } result)
                _current = result;
            else
            {
                Error = DivideByZero;
                _typed = "";
                return;
            }
            Record(expression, result);
        }
        else
        {
            // With nothing pending and nothing to repeat, "=" only fixes the typed figure as the
            // current number.
            _current = Value;
        }
        _typed = "";
        _startNewEntry = true;
        _expressionSoFar = "";
    }

    // ---------------------------------------------------------------------
    // Memory and other single-number functions

    /// The percent key: "the part is out of this amount". After typing 30 and pressing
    /// +, typing 11 and pressing % gives 3.3, 11% of 30, which "=" then adds to it.
    /// On its own it gives a fraction: 30 % is 0.3.
    public void Percent()
    {
        if (Error is not null) return;
        Dec v = Value;
        Dec result;
        // Only + and − take a part of the stored amount. With ×, "30 × 11 %" gives 0.11, and "="
        // then gives 3.3.
        if (_pending is { } op && _stored is { } stored && IsAdditive(op))
            result = stored * v / Dec.Hundred;
        else
            result = Num.Divide(v, Dec.Hundred) ?? Dec.Zero;
        _current = result;
        _typed = "";
        // Left false so the next operator or "=" uses the percent as its operand.
        _startNewEntry = false;
    }

    /// <summary>M+: adds the figure shown into the memory.</summary>
    public void MemoryAdd() { if (Error is null) Memory += Value; }

    /// <summary>M−: subtracts the figure shown from the memory.</summary>
    public void MemorySubtract() { if (Error is null) Memory -= Value; }

    /// <summary>MR: recalls the memory as the next number to use.</summary>
    public void MemoryRecall() => Load(Memory);

    /// <summary>MC: clears the memory.</summary>
    public void MemoryClear() => Memory = Dec.Zero;

    /// The square root of the number shown. A negative number has none, and the line
    /// says so.
    public void SquareRoot()
    {
        if (Error is not null) return;
        Dec v = Value;
        if (SquareRootOf(v) is not { } root)
        {
            Error = "Not a number";
            _typed = "";
            return;
        }
        Settle("\u221a(" + Format(v) + ")", root);
    }

    /// The number shown, taken to the power of two.
    public void Square()
    {
        if (Error is not null) return;
        Dec v = Value;
        Settle(Format(v) + "\u00b2", v * v);
    }

    // 1/x: one over the number shown. Zero has no reciprocal, and the line says
    // Cannot divide by zero.
    public void Reciprocal()
    {
        if (Error is not null) return;
        Dec v = Value;
        if (Num.Divide(Dec.One, v) is not { } r)
        {
            Error = DivideByZero;
            _typed = "";
            return;
        }
        Settle("1/" + Format(v), r);
    }

    // One press that reaches an answer: the roll gets it, and typing starts over.
    private void Settle(string expression, Dec result)
    {
        _current = result;
        _typed = "";
        // False so a following "=" uses the result: "5 + 9 √ =" gives 8.
        _startNewEntry = false;
        Record(expression, result);
    }

    // The square root of a value: a first guess from the floating-point root, then
    // refined by Newton's method in exact decimals until it no longer changes.
    internal static Dec? SquareRootOf(Dec value)
    {
        // Zero is answered at once, since a floating-point root of zero would fail the check
        // below.
        if (value.IsZero) return Dec.Zero;
        if (value < Dec.Zero) return null;
        double t = Math.Sqrt(Num.Double(value));
        // A double root that is infinite, or that underflows to zero, gives no root.
        if (!double.IsFinite(t) || t <= 0) return null;
        // The "R" invariant format keeps every digit of the double and a '.' separator in any
        // culture.
        if (Dec.FromString(t.ToString("R", System.Globalization.CultureInfo.InvariantCulture)) is not { } guess || guess <= Dec.Zero) return null;
        // Each step averages the guess with value / guess and stops once a step no longer changes
        // it, with at most 60 steps. For 9 the guess 3 gives (3 + 3) / 2 = 3 and stops at once.
        for (int i = 0; i < 60; i++)
        {
            // If a division yields nothing, the latest guess is the answer.
            if (Num.Divide(value, guess) is not { } q) return guess;
            if (Num.Divide(guess + q, 2) is not { } m) return guess;
            if (m == guess) break;
            guess = m;
        }
        return guess;
    }

    /// The paste key: puts a number in without typing it, for copy and paste; anything that
    /// is not a number is ignored.
    public bool Paste(string text)
    {
        // Text that is not a number leaves the calculator as it was.
        if (Num.Parse(text) is not { } n) return false;
        Load(n);
        return true;
    }

    /// Puts a value in as the number on the display (MR, Paste).
    public void Load(Dec value)
    {
        // Clearing the error here lets MR and Paste recover from an error.
        Error = null;
        _current = value;
        _typed = "";
        _startNewEntry = false;
    }

    // ---------------------------------------------------------------------

    private void PerformPending(Dec rhs)
    {
        // Without both a pending operation and a first operand, nothing happens.
        if (_pending is not { } op || _stored is not { } lhs) return;
        string expression = $"{Format(lhs)} {Symbol(op)} {Format(rhs)}";
        if (Apply(lhs, op, rhs) is not { } result)
        {
            Error = DivideByZero;
            _typed = "";
            return;
        }
        _stored = result;
        _current = result;
        _pending = null;
        Record(expression, result);
    }

    private void Record(string expression, Dec result)
    {
        _tapeCounter++;
        // Newest first; past forty entries, the oldest are dropped.
        _tape.Insert(0, new TapeEntry(_tapeCounter, expression, result));
        if (_tape.Count > TapeLimit)
            _tape.RemoveRange(TapeLimit, _tape.Count - TapeLimit);
    }

    // Adding or subtracting is when the part-out-of-the-amount reading applies.
    private static bool IsAdditive(Operation op) => op is Operation.Add or Operation.Subtract;

    /// <summary>
    /// Only division can give null; every caller shows that as DivideByZero.
    /// </summary>
    internal static Dec? Apply(Dec lhs, Operation op, Dec rhs) => op switch
    {
        Operation.Add => lhs + rhs,
        Operation.Subtract => lhs - rhs,
        Operation.Multiply => lhs * rhs,
        _ => Num.Divide(lhs, rhs),
    };

    /// A result is shown with up to ten places, trailing zeros dropped.
    public static string Format(Dec value) => Num.String(value, DisplayPlaces, true);

    /// The number being typed, with thousands separators so what is pressed is what is read.
    public static string FormatTyped(string raw)
    {
        // Only the whole part is grouped; the fraction is kept as typed, so "12." and "1234.50"
        // keep their point and trailing zero.
        string sign = raw.StartsWith('-') ? "-" : "";
        string body = raw[sign.Length..];
        int dot = body.IndexOf('.');
        string whole = dot < 0 ? body : body[..dot];
        StringBuilder sb = new StringBuilder();
        if (sign.Length > 0) sb.Append('-');
        sb.Append(Num.Group(whole));
        if (dot >= 0) sb.Append('.').Append(body[(dot + 1)..]);
        return sb.ToString();
    }

    /// The whole roll as a listing, oldest first.
    public string TapeText() =>
        string.Join("\n", _tape.AsEnumerable().Reverse().Select(e => e.Expression + " = " + e.ResultText));
}
