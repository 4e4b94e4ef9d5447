/*
 * Evaluates arithmetic text by recursive descent. ParseSum handles + and -, and calls ParseProduct
 * for * and /, which in turn calls ParseFactor for signs, brackets and numbers. All three share
 * _text and _pos, which Evaluate resets on each call. Each returns false as soon as the input
 * stops fitting the grammar.
 */
using System.Globalization;

namespace GingerCore
{
    /// <summary>
    /// Вычисление арифметического выражения: числа (разделитель дробной части '.' или ','), + - * / и скобки
    /// </summary>
    public class MathParser
    {
        private string _text;
        private int _pos;

        public bool Evaluate(string expression, out double result)
        {
            result = 0;
            if (string.IsNullOrWhiteSpace(expression))
                return false;
            // Only plain spaces are removed, and commas become dots before parsing, so "1,5*2"
            // becomes "1.5*2" and yields 3.
            _text = expression.Replace(" ", string.Empty).Replace(',', '.');
            _pos = 0;
            // The whole input must be consumed: in "2)3" parsing stops at ')' with _pos short of
            // the end, so the result is rejected.
            if (!ParseSum(out result) || _pos != _text.Length)
                return false;
            // Division by zero gives infinity or NaN rather than an exception, so "1/0" and "0/0"
            // are rejected here.
            return !double.IsNaN(result) && !double.IsInfinity(result);
        }

        private bool ParseSum(out double value)
        {
            if (!ParseProduct(out value))
                return false;
            while (_pos < _text.Length && (_text[_pos] == '+' || _text[_pos] == '-'))
            {
                char op = _text[_pos++];
                if (!ParseProduct(out double right))
                    return false;
                // The loop folds left to right, so "8-3-2" is (8-3)-2 = 3.
                value = op == '+' ? value + right : value - right;
            }
            return true;
        }

        private bool ParseProduct(out double value)
        {
            if (!ParseFactor(out value))
                return false;
            while (_pos < _text.Length && (_text[_pos] == '*' || _text[_pos] == '/'))
            {
                char op = _text[_pos++];
                if (!ParseFactor(out double right))
                    return false;
                value = op == '*' ? value * right : value / right;
            }
            return true;
        }

        private bool ParseFactor(out double value)
        {
            value = 0;
            if (_pos >= _text.Length)
                return false;
            char c = _text[_pos];
            // Unary signs recurse, so "--2" is 2, and "-2*3" is (-2)*3, because a sign binds only
            // to the next factor.
            if (c == '-' || c == '+')
            {
                _pos++;
                if (!ParseFactor(out value))
                    return false;
                if (c == '-')
                    value = -value;
                return true;
            }
            if (c == '(')
            {
                _pos++;
                if (!ParseSum(out value) || _pos >= _text.Length || _text[_pos] != ')')
                    return false;
                _pos++;
                return true;
            }
            int start = _pos;
            // Digits and dots are scanned greedily and handed to TryParse. It rejects "1.2.3", and
            // it rejects the empty span that the leading '*' of "*2" produces.
            while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.'))
                _pos++;
            return double.TryParse(_text.Substring(start, _pos - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value);
        }
    }
}
