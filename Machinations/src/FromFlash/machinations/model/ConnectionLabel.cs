/*
 * Turns a connection's label text into a label type, a base number and an optional interval, and
 * keeps a run's changes beside them. Setting Text parses the trimmed text and then calls Reset, so
 * each new text starts with no modifier, a multiplier of 1 and no roll. During a run, the Modify
 * methods shift the result, GenerateNewValue rolls dice, and Value combines them, clamped to Min
 * and Max. Save and Restore copy only those four run values, never the parsed text.
 */
using System;
using System.Globalization;

namespace Machinations.FromFlash.machinations.model {
	/// <summary>
	/// Label of a connection. Text is parsed into a type and a value:
	/// "" is 1, "n" is n, "n%" a probability, "+n" or "-n" a change of value (with "%", "i", "m" or
	/// "c" after it a change of probability, interval, multiplier or capacity), "==n", "!=n", "&lt;n",
	/// "&gt;n", "&lt;=n", "&gt;=n" and "a..b" conditions, "D6" or "2D6" dice rolled anew each time,
	/// "R6" a random whole number from 0 to 6, "*" a trigger and "!" a reverse trigger. "/n" after
	/// any of them sets an interval of n. What a run changes (modifier, multiplier, interval and the
	/// last roll) is kept apart from the text, so Reset brings the label back to its text.
	/// </summary>
	public class ConnectionLabel {
		string m_text;
		LabelType m_type;
		LabelType m_intervalType;
		double m_baseValue;
		double m_rangeLow;
		int m_diceCount;
		int m_interval;
		double m_modifier;
		double m_multiplier;
		double m_intervalModifier;
		double m_drawnValue;
		double m_min;
		double m_max;

		public ConnectionLabel() {
			// The bounds start at the int range, so clamping changes nothing until Min or Max is
			// set.
			m_min = int.MinValue;
			m_max = int.MaxValue;
			Text = "";
		}

		public string Text {
			get { return m_text; }
			set {
				// The untrimmed text is kept for saving, while parsing sees it trimmed.
				m_text = value ?? "";
				Parse(m_text.Trim());
				Reset();
			}
		}

		public LabelType Type {
			get { return m_type; }
		}

		public LabelType IntervalType {
			get { return m_intervalType; }
		}

		public int Interval {
			// The interval never drops below 1: "x/2" with an interval modifier of -5 gives Max(1,
			// -3) = 1.
			get { return Math.Max(1, m_interval + (int) m_intervalModifier); }
		}

		public double Value {
			get {
				double value;
				switch (m_type) {
					case LabelType.Dice:
					case LabelType.DynamicDice:
						value = m_drawnValue + m_modifier;
						break;
					case LabelType.FixedValue:
					case LabelType.ChangeValue:
					case LabelType.ChangeInterval:
					case LabelType.ChangeProbability:
					case LabelType.ChangeMultiplier:
					case LabelType.ChangeCapacity:
					case LabelType.Probability:
						// Example: "3" after ModifyMultiplier(1) gives (3 + 0) * 2 = 6.
						value = (m_baseValue + m_modifier) * m_multiplier;
						break;
					default:
						// Conditions, triggers and unparsable text give their base number
						// unclamped, which is 0 for "*", "!" and bad text.
						return m_baseValue;
				}
				return Math.Min(Math.Max(value, m_min), m_max);
			}
		}

		public double Min {
			get { return m_min; }
			set { m_min = value; }
		}

		public double Max {
			get { return m_max; }
			set { m_max = value; }
		}

		public bool IsCondition() {
			switch (m_type) {
				case LabelType.EqualTo:
				case LabelType.NotEqualTo:
				case LabelType.Less:
				case LabelType.Greater:
				case LabelType.LessOrEqual:
				case LabelType.GreaterOrEqual:
				case LabelType.Range:
					return true;
				default:
					return false;
			}
		}

		public bool CheckCondition(int value) {
			switch (m_type) {
				case LabelType.EqualTo:
					return value == m_baseValue;
				case LabelType.NotEqualTo:
					return value != m_baseValue;
				case LabelType.Less:
					return value < m_baseValue;
				case LabelType.Greater:
					return value > m_baseValue;
				case LabelType.LessOrEqual:
					return value <= m_baseValue;
				case LabelType.GreaterOrEqual:
					return value >= m_baseValue;
				case LabelType.Range:
					// Both ends count: "2..5" accepts 2 and 5 but not 6.
					return value >= m_rangeLow && value <= m_baseValue;
				default:
					// Labels that are not conditions accept every value.
					return true;
			}
		}

		public void Modify(double delta) {
			m_modifier += delta;
		}

		public void ModifyMultiplier(int delta) {
			m_multiplier += delta;
		}

		public void ModifyInterval(int delta) {
			m_intervalModifier += delta;
		}

		/// <summary>
		/// Rolls dice labels anew; other labels keep their value.
		/// </summary>
		public void GenerateNewValue() {
			if (m_type == LabelType.DynamicDice) {
				m_drawnValue = 0;
				// "2D6" adds two draws of Next(1, 7); the count comes from Parse and the sides
				// from the base number.
				for (int i = 0; i < m_diceCount; i++) m_drawnValue += RandomUtils.Random.Next(1, (int) m_baseValue + 1);
			}
			else if (m_type == LabelType.Dice) m_drawnValue = RandomUtils.Random.Next(0, (int) m_baseValue + 1);
		}

		public void Reset() {
			m_modifier = 0;
			// The multiplier goes back to 1, not 0, because Value multiplies by it.
			m_multiplier = 1;
			m_intervalModifier = 0;
			m_drawnValue = 0;
		}

		public double[] Save() {
			// Restore reads the values back by these same four positions, so the order must match.
			return new[] { m_modifier, m_multiplier, m_intervalModifier, m_drawnValue };
		}

		public void Restore(double[] values) {
			m_modifier = values[0];
			m_multiplier = values[1];
			m_intervalModifier = values[2];
			m_drawnValue = values[3];
		}

		void Parse(string text) {
			m_intervalType = LabelType.None;
			m_interval = 1;
			var slash = text.LastIndexOf('/');
			// A failed TryParse writes 0 into m_interval, so the else below puts 1 back. Example:
			// "D6/3" gives interval 3 and leaves "D6" to parse.
			if (slash >= 0 && int.TryParse(text.Substring(slash + 1), out m_interval)) {
				m_intervalType = LabelType.FixedValue;
				text = text.Substring(0, slash).Trim();
			}
			else m_interval = 1;

			m_baseValue = 0;
			m_type = LabelType.None;
			// Each branch that fails to read its number leaves the type None.
			if (text == "") SetValue(LabelType.FixedValue, "1");
			else if (text == "*") m_type = LabelType.Trigger;
			else if (text == "!") m_type = LabelType.ReverseTrigger;
			else if (text.StartsWith("==")) SetValue(LabelType.EqualTo, text.Substring(2));
			else if (text.StartsWith("!=")) SetValue(LabelType.NotEqualTo, text.Substring(2));
			else if (text.StartsWith("<=")) SetValue(LabelType.LessOrEqual, text.Substring(2));
			else if (text.StartsWith(">=")) SetValue(LabelType.GreaterOrEqual, text.Substring(2));
			else if (text.StartsWith("<")) SetValue(LabelType.Less, text.Substring(1));
			else if (text.StartsWith(">")) SetValue(LabelType.Greater, text.Substring(1));
			else if (text.Contains("..")) {
				var bounds = text.Split(new[] { ".." }, StringSplitOptions.None);
				// The upper bound goes through SetValue; if the lower bound then fails, the type
				// falls back to None.
				if (SetValue(LabelType.Range, bounds[1]) && !TryNumber(bounds[0], out m_rangeLow)) m_type = LabelType.None;
			}
			else if (text.IndexOf('D') >= 0) {
				var parts = text.Split('D');
				m_diceCount = 1;
				// "D6" leaves the count at 1; a negative or unreadable count leaves the label
				// None.
				if ((parts[0] == "" || int.TryParse(parts[0], out m_diceCount)) && m_diceCount >= 0)
					SetValue(LabelType.DynamicDice, parts[1]);
			}
			else if (text.StartsWith("R")) SetValue(LabelType.Dice, text.Substring(1));
			else if (text.StartsWith("+") || text.StartsWith("-")) {
				var type = LabelType.ChangeValue;
				switch (text[text.Length - 1]) {
					case '%':
						type = LabelType.ChangeProbability;
						break;
					case 'i':
						type = LabelType.ChangeInterval;
						break;
					case 'm':
						type = LabelType.ChangeMultiplier;
						break;
					case 'c':
						type = LabelType.ChangeCapacity;
						break;
				}
				// A plain "+3" keeps its sign for the number parser; "-2i" drops the suffix and
				// parses "-2".
				SetValue(type, type == LabelType.ChangeValue ? text : text.Substring(0, text.Length - 1));
			}
			else if (text.EndsWith("%")) SetValue(LabelType.Probability, text.Substring(0, text.Length - 1));
			else SetValue(LabelType.FixedValue, text);
		}

		bool SetValue(LabelType type, string number) {
			// On failure the base number becomes 0 and the type stays as Parse last set it.
			if (!TryNumber(number, out m_baseValue)) return false;
			m_type = type;
			return true;
		}

		static bool TryNumber(string text, out double value) {
			return double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}
	}
}
