/*
 * Implements a WPF TextBox for numeric entry whose keystrokes, text changes, wheel turns and arrow
 * keys are all checked against the DecimalPlaces, Minimum and Maximum dependency properties. Typed
 * text is filtered twice: OnKeyDown refuses characters in the wrong place, and OnTextChanged
 * strips any insertion that leaves an unreadable or out-of-range string. Writing Value rewrites
 * Text through the coerce callback, which keeps Value and Text in step. The isSend flag decides
 * whether a text change is copied into inputBuff, and Enter and losing focus commit that buffer
 * into Value. The Type code picks the wheel and arrow stepping rules, and codes 3 and 4 also allow
 * the word OFF at the low or high end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using KA_Upgrade.DLL_Common;

namespace KA_Upgrade.PublicFunction
{
    /// <summary>
    /// Type selects the stepping behaviour: 0 steps Value by fixed amounts, 1 moves through a
    /// position mapping from PublicFuntion_Common, 2 and 5 use banded step tables, 3 shows OFF at
    /// or below Minimum and 4 shows OFF at or above Maximum. For arrow keys, types 1 and 2 share
    /// the plain stepping of type 0.
    /// </summary>
    public class PublicFuntion_NumericTextBox : TextBox
    {
        #region 属性
        #region public
        //小数位数
        public static readonly DependencyProperty DecimalProperty = DependencyProperty.Register("DecimalPlaces", typeof(ushort), typeof(PublicFuntion_NumericTextBox));
        //文本框类型
        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register("Type", typeof(decimal), typeof(PublicFuntion_NumericTextBox));
        //可输入的最大值
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(decimal), typeof(PublicFuntion_NumericTextBox));
        //可输入的最小值
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(decimal), typeof(PublicFuntion_NumericTextBox));
        //数值
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(decimal), typeof(PublicFuntion_NumericTextBox), new PropertyMetadata((decimal)0, null, new CoerceValueCallback(OnValueChanged)));
        //鼠标滚轮值
        public static readonly DependencyProperty MouseWheelProperty = DependencyProperty.Register("MouseWheelNum", typeof(decimal), typeof(PublicFuntion_NumericTextBox));
        //方向键盘按下改变布景
        public static readonly DependencyProperty KeyDownUpAndDownProperty = DependencyProperty.Register("KeyDownUpAndDownNum", typeof(decimal), typeof(PublicFuntion_NumericTextBox));
        //是否更新界面参数
        public bool isRefreshCurve = false;
        //是否发送
        public bool isSend = true;
        /// <summary>
        /// Text waiting to be committed; NumericBox_LostFocus converts it into Value, and it stays
        /// empty until something is accepted. The isSend flag above gates it: the preview handler
        /// clears isSend for keys other than Up and Down (types 0 to 4), OnKeyDown clears it for
        /// digit, accepted point and minus keys, and OnKeyUp sets it again. Characters typed by
        /// hand therefore stay out of the buffer until Enter copies the checked text.
        /// </summary>
        public string inputBuff = string.Empty;
        #endregion
        #endregion
        #region 方法
        public PublicFuntion_NumericTextBox()
        {
            ContextMenu = null;

            // Leaving the control commits whatever inputBuff holds, as filled by Enter, the wheel
            // or the arrow keys.
            LostFocus += new RoutedEventHandler(NumericBox_LostFocus);
        }
        #region 属性赋值
        /// <summary>
        /// Hides the inherited Text from the designer and IntelliSense while passing reads and
        /// writes straight to the base property, so text change handling still runs.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public new string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
            }
        }

        [Category("输入设置")]
        [Description("小数位数,0表示不能输入小数")]
        public ushort DecimalPlaces
        {
            get
            {
                return (ushort)this.GetValue(DecimalProperty);
            }
            set { SetValue(DecimalProperty, value); }
        }

        [Category("输入设置")]
        [Description("文本框类型")]
        [DefaultValue(0)]
        public decimal Type
        {
            get
            {
                return (decimal)this.GetValue(TypeProperty);
            }
            set { SetValue(TypeProperty, value); }
        }

        [Category("输入设置")]
        [Description("可输入的最大值")]
        [DefaultValue(0)]
        public decimal Maximum
        {
            get
            {
                return (decimal)this.GetValue(MaximumProperty);
            }
            set { SetValue(MaximumProperty, value); }
        }

        [Category("输入设置")]
        [Description("可输入的最小值")]
        [DefaultValue(0)]
        public decimal Minimum
        {
            get
            {
                return (decimal)this.GetValue(MinimumProperty);
            }
            set { SetValue(MinimumProperty, value); }
        }

        [Category("输入设置")]
        [Description("数值")]
        [DefaultValue(0)]
        public decimal Value
        {
            get
            {
                return (decimal)this.GetValue(ValueProperty);
            }
            set { SetValue(ValueProperty, value); }
        }

        [Category("鼠标滚轮设置")]
        [Description("鼠标滚轮值")]
        [DefaultValue(0)]
        public decimal MouseWheelValue
        {
            get
            {
                return (decimal)this.GetValue(MouseWheelProperty);
            }
            set { SetValue(MouseWheelProperty, value); }
        }

        [Category("方向键盘按下改变布景")]
        [Description("方向键盘按下改变布景")]
        [DefaultValue(0)]
        public decimal KeyDownUpAndDownValue
        {
            get
            {
                return (decimal)this.GetValue(KeyDownUpAndDownProperty);
            }
            set { SetValue(KeyDownUpAndDownProperty, value); }
        }


        /// <summary>
        /// Runs as the coerce callback of Value, so an assignment to Value rewrites Text with the
        /// decimal's own string form; for example Value = 2.50m gives the text 2.50. Writing Text
        /// here raises OnTextChanged, which copies the text into inputBuff when isSend is true. The
        /// value itself is returned unchanged.
        /// </summary>
        static object OnValueChanged(DependencyObject d, object baseValue)
        {
            decimal newValue = (decimal)baseValue;
            (d as PublicFuntion_NumericTextBox).Text = newValue.ToString();
            return newValue;
        }
        #endregion

        #region 对值进行合法化
        /// <summary>
        /// Commits the buffered text. For type 3 a number must lie strictly above Minimum,
        /// otherwise OFF is shown; with Minimum 20, a buffer of 25 sets Value to 25 while 20 shows
        /// OFF. Type 4 mirrors this against Maximum. For any other type the buffer goes straight
        /// into Value with no range check here.
        /// </summary>
        private void NumericBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty buffer means nothing has been accepted since the control was created, so
            // the current text is left as is.
            if (inputBuff.Equals(""))
            {
                return;
            }
           if (Type == 3)
			{
				// A buffered OFF is only redisplayed; Value keeps its previous number.
				if (inputBuff.Equals("OFF"))
				{
					Text = "OFF";
				}
				else
				{
					if (Convert.ToDecimal(inputBuff) > Minimum)
					{
						Value = Convert.ToDecimal(inputBuff);
					}
					else
					{
						Text = "OFF";
					}
				}
			}
			else if (Type == 4)
			{
				if(inputBuff.Equals("OFF"))
				{
					Text = "OFF";
				}
				else
				{
					if (Convert.ToDecimal(inputBuff) < Maximum)
					{
						Value = Convert.ToDecimal(inputBuff);
					}
					else
					{
						Text = "OFF";
					}
				}
			}
			else
			{
				Value = Convert.ToDecimal(inputBuff);
			}
        }
        #endregion
        #region 响应文本框变更
        /// <summary>
        /// Checks the text after each edit and undoes an insertion that makes it invalid. Only the
        /// first entry of e.Changes is examined, and only insertions (AddedLength above 0) are
        /// checked, so deletions always stand. The bound checks are one-sided when the whole range
        /// lies on one side of zero, which lets partly typed numbers through.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            TextChange[] changetext = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(changetext, 0);
            // Offset is where the insertion began; it is used both to cut the inserted characters
            // back out and to put the caret there.
            int offset = changetext[0].Offset;
            if (changetext[0].AddedLength > 0)
            {
                bool IsSameText = false;
                // With DecimalPlaces 0 any point makes the text invalid, however it parses.
                if (DecimalPlaces == 0 && Text.Contains("."))
                {
                    IsSameText = true;
                }

                double result = 0;
                // Range entirely negative: only the lower bound is checked, so with Minimum -100
                // and Maximum -10 typing -5 stays (it may become -50), while -500 is cut back at
                // its last digit. Because | binds tighter than &&, the whole OR result is
                // overridden when the text is exactly a minus sign or, for types 3 and 4, exactly
                // OFF.
                if (Maximum < 0)
                {
                    if (
                         (!double.TryParse(Text, out result) ||
                         Text.Contains(" ") ||
                         Text.Contains(",") ||
                         Convert.ToDecimal(Text) < Minimum) |
                         IsSameText && Text != "-" && (!((Type == 3) || (Type == 4)) || !Text.Equals("OFF"))
                         )
                    {
                        // Assigning Text raises OnTextChanged again for the restored string;
                        // Select then leaves the caret where the rejected characters began.
                        Text = Text.Remove(offset, changetext[0].AddedLength);
                        Select(offset, 0);
                    }
                }
                else if (Minimum > 0)
                {
                    // Range entirely positive: only the upper bound is checked, so with Minimum 20
                    // and Maximum 20000 typing 1 stays (it may become 100) while 30000 is cut back
                    // at its last digit. No lone-minus case is needed, since OnKeyDown refuses the
                    // minus key when Minimum is not negative.
                    if (
                         (!double.TryParse(Text, out result) ||
                         Convert.ToDecimal(Text) > Maximum ||
                         Text.Contains(" ") ||
                         Text.Contains(",")) |
                         IsSameText && (!((Type == 3) || (Type == 4)) || !Text.Equals("OFF"))
                         )
                    {
                        Text = Text.Remove(offset, changetext[0].AddedLength);
                        Select(offset, 0);
                    }
                }
                else
                {
                    // Range spanning zero, or both bounds 0: both bounds are checked, so with
                    // Minimum -10 and Maximum 10 typing 15 is cut back at the 5. A lone minus is
                    // kept by the && override.
                    if (
                        (!double.TryParse(Text, out result) ||
                        Convert.ToDecimal(Text) > Maximum ||
                        Text.Contains(" ") ||
                        Text.Contains(",") ||
                        Convert.ToDecimal(Text) < Minimum) |
                        IsSameText && Text != "-"
                        )
                    {
                        // For types 3 and 4 the text OFF is exempted by this separate test instead
                        // of inside the condition.
                        if (!((Type == 3) || (Type == 4)) || !Text.Equals("OFF"))
                        {
                            Text = Text.Remove(offset, changetext[0].AddedLength);
                            Select(offset, 0);
                        }
                    }
                }
            }
			
			// Only changes made while isSend is true, such as those from the wheel or the arrow
			// keys, reach inputBuff; an empty box, a lone minus or a string with a space is never
			// buffered.
			if (isSend)
			{
				if (!Text.Equals("") && !Text.Equals("-") && !Text.Contains(" "))
				{
					inputBuff = Text;
				}

			}
        }
        #endregion

        #region 对于文本框键盘事件的验证
        /// <summary>
        /// Filters keystrokes before they become text, using the caret position and the existing
        /// point. Enter checks and commits; digit, point and minus keys are accepted or refused
        /// through e.Handled; every other key is marked handled.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);


            // Index of the existing decimal point, or -1 when there is none; it decides whether a
            // digit would land in the fraction.
            int pointIndex = Text.IndexOf('.');
            if (e.Key == Key.Return)
            {
                if (!Text.Equals("") && !Text.Equals("-") && !Text.Contains(" "))
                {
                    // TextCheck rounds and clamps the text into Value, which rewrites Text, so
                    // after a successful Enter inputBuff takes the corrected string, not the typed
                    // one.
                    if (TextCheck(Text))
                    {
                        inputBuff = Text;
                        isSend = true;
                    }
                }
            }
            else
            {
                if (e.Key >= Key.D1 && e.Key <= Key.D9 || e.Key >= Key.NumPad1 && e.Key <= Key.NumPad9)
                {
                    isSend = false;
                    // A digit after the point is accepted only while the fraction has fewer than
                    // DecimalPlaces digits; with DecimalPlaces 2, text 1.2 counts 3 - 1 - 1 = 1
                    // and takes a digit, but 1.25 counts 2 and does not. The count covers every
                    // digit after the point, not just those before the caret, and ignores any
                    // selection the digit would replace.
                    if (pointIndex != -1 && SelectionStart > pointIndex)
                    {
                        if (Text.Length - pointIndex - 1 < DecimalPlaces)
                        {
                            e.Handled = false;
                        }
                        else
                        {
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        e.Handled = false;
                    }
                }
                else if (e.Key == Key.D0 || e.Key == Key.NumPad0)
                {
                    isSend = false;
                    // A zero at the very start is always accepted. Elsewhere it is accepted when
                    // the text does not begin with 0; when it does, only in a 0.x fraction within
                    // DecimalPlaces. So with DecimalPlaces 2, text 0.5 can become 0.50, but text 0
                    // cannot become 00.
                    if (SelectionStart > 0)
                    {
                        //0xxx.
                        if (Text.Substring(0, 1) != "0")
                        {
                            e.Handled = false;
                        }
                        else if (pointIndex == 1)
                        {
                            if (Text.Length - pointIndex - 1 < DecimalPlaces)
                            {
                                e.Handled = false;
                            }
                            else
                            {
                                e.Handled = true;
                            }
                        }
                        else
                        {
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        e.Handled = false;
                    }
                }
                else if (e.Key == Key.Decimal || e.Key == Key.OemPeriod)
                {
                    // The point is accepted only once and only when DecimalPlaces is above 0. If
                    // the caret is at the start, any selection is dropped and a 0 is put in front
                    // with the caret after it, so with text 5 and the caret before it, pressing
                    // the point yields 0.5.
                    if (pointIndex == -1 && DecimalPlaces > 0)
                    {
                        isSend = false;
                        if (SelectionStart == 0)
                        {
                            Text = "0" + Text.Remove(0, SelectionLength);
                            SelectionStart = 1;
                        }
                        e.Handled = false;
                    }
                    else
                    {
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
                {
                    isSend = false;
                    // A minus is accepted only as the first character, only once, and only when
                    // Minimum is negative.
                    if (Minimum < 0 && Text.IndexOf('-') == -1 && SelectionStart == 0)
                    {
                        e.Handled = false;
                    }
                    else
                    {
                        e.Handled = true;
                    }
                }
                else
                {
                    // Any other key, including letters, is marked handled.
                    e.Handled = true;
                }
            }
        }
        #endregion

        #region 鼠标滚轮事件
        /// <summary>
        /// Steps the number on each wheel event using the rules for the current Type. isSend is set
        /// first so the resulting text reaches inputBuff and is committed on focus loss. The switch
        /// matches Type's string form, so a Type of 1.0m, which prints as 1.0, matches no case and
        /// the wheel does nothing.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            isSend = true;
            if (!Text.Equals("") && !Text.Equals("-") && !Text.Contains(" "))
            {
                switch (Type.ToString())
                {
                    case "0":
                        MouseWheelType_Normal(e);
                        break;
                    case "1":
                        MouseWheelType_Fre(e);
                        break;
                    case "2":
                        MouseWheelType_Q(e);
                        break;
					case "3":
						MouseWheelHpfType_Fre(e);break;
					case "4":
						MouseWheelLpfType_Fre(e);break;
					case "5":
						MouseWheelType_Atk(e);break;
                        default:
                        break;
                }
            }
        }

        /// <summary>
        /// Parses Text into Value first, which also normalises Text through the coerce callback.
        /// Inside the range the value moves by MouseWheelValue and is clamped, so with Minimum 0,
        /// Maximum 10 and step 3, 9 goes up to 10 and 2 goes down to 0; a Delta of 0 counts as
        /// down. A value already outside the range is only snapped back to the nearer bound,
        /// without a step.
        /// </summary>
        private void MouseWheelType_Normal(MouseWheelEventArgs e)
        {
            Value = Convert.ToDecimal(Text);
            if (Value <= Maximum && Value >= Minimum)
            {
                if (e.Delta > 0)
                {
                    if (Value + MouseWheelValue >= Maximum)
                    {
                        Value = Maximum;
                    }
                    else
                    {
                        Value = Value + MouseWheelValue;
                    }
                }
                else
                {
                    if (Value - MouseWheelValue <= Minimum)
                    {
                        Value = Minimum;
                    }
                    else
                    {
                        Value = Value - MouseWheelValue;
                    }
                }
            }
            else
            {
                if (Value > Maximum)
                {
                    Value = Maximum;
                }
                else if (Value < Minimum)
                {
                    Value = Minimum;
                }
            }
        }

        /// <summary>
        /// Steps on a position scale instead of the raw number: CalcXPos6 turns the current text
        /// into a position over the Minimum to Maximum span, the position moves by 120 per event
        /// whatever the size of Delta and is held within Minimum and Maximum, and CalcFreq6 turns
        /// it back into a number rounded to a whole value. The result goes to Text, not Value, and
        /// is committed later through inputBuff. Text must be a whole number here, since it is also
        /// read with Convert.ToInt32.
        /// </summary>
        public void MouseWheelType_Fre(MouseWheelEventArgs e)
        {
            double pos = PublicFuntion_Common.CalcXPos6(Convert.ToDouble(Minimum), Convert.ToDouble(Maximum), Convert.ToDouble(Text), (Convert.ToDouble(Maximum) - Convert.ToDouble(Minimum)));
            double freqvalue;
            if (e.Delta > 0)
            {
                pos = pos + 120;
                if (pos > Convert.ToDouble(Maximum))
                {
                    pos = Convert.ToDouble(Maximum);
                }
                freqvalue = Math.Round(PublicFuntion_Common.CalcFreq6(pos - Convert.ToDouble(Minimum), Convert.ToDouble(Minimum), Convert.ToDouble(Maximum), (Convert.ToDouble(Maximum) - Convert.ToDouble(Minimum))));
                // If rounding left the number less than 1 above where it started, it is pushed up
                // by one so each upward notch changes the text; for example 20 rounding back to 20
                // becomes 21. A result below Minimum is lifted to Minimum + 1, and one at or above
                // Maximum becomes Maximum.
                if (freqvalue - Convert.ToInt32(Text) < 1)
                {
                    if (freqvalue < Convert.ToDouble(Maximum))
                    {
                        if (freqvalue >= Convert.ToDouble(Minimum))
                        {
                            freqvalue = freqvalue + 1;
                        }
                        else
                        {
                            freqvalue = Convert.ToDouble(Minimum) + 1;
                        }
                    }
                    else
                    {
                        freqvalue = Convert.ToInt32(Maximum);
                    }
                }
                Text = freqvalue.ToString();
            }
            else
            {
                pos = pos - 120;
                if (pos < Convert.ToDouble(Minimum))
                {
                    pos = Convert.ToDouble(Minimum);
                }
                freqvalue = Math.Round(PublicFuntion_Common.CalcFreq6(pos - Convert.ToDouble(Minimum), Convert.ToDouble(Minimum), Convert.ToDouble(Maximum), (Convert.ToDouble(Maximum) - Convert.ToDouble(Minimum))));
                // The downward case mirrors this: a move of less than 1 is forced down by one, and
                // a result at or below Minimum becomes Minimum.
                if (Convert.ToInt32(Text) - freqvalue < 1)
                {
                    if (freqvalue > Convert.ToDouble(Minimum))
                    {
                        freqvalue = freqvalue - 1;
                    }
                    else
                    {
                        freqvalue = Convert.ToInt32(Minimum);
                    }
                }
                Text = freqvalue.ToString();
            }
        }

        /// <summary>
        /// Steps by a size picked from the value before the step: 0.1 below 3, 0.2 from 3, 0.5 from
        /// 5, 1 from 10 and 10 from 30 up to 128, with 0.1 also used below 0.4 and from 128.
        /// Because the band is chosen before moving, steps are not symmetric: 4.8 goes up to 5.0,
        /// but 5.0 goes down by 0.5 to 4.5. The result is clamped to Minimum and Maximum.
        /// </summary>
        public void MouseWheelType_Q(MouseWheelEventArgs e)
        {
            double Q = Convert.ToDouble(Text);
            double increment = 0.1;
            if (Q >= 0.4 && Q < 3)
            {
                increment = 0.1;
            }
            else if (Q >= 3 && Q < 5)
            {
                increment = 0.2;
            }
            else if (Q >= 5 && Q < 10)
            {
                increment = 0.5;
            }
            else if (Q >= 10 && Q < 30)
            {
                increment = 1;
            }
            else if (Q >= 30 && Q < 128)
            {
                increment = 10;
            }

            if (e.Delta > 0)
            {
                Q = Q + increment;
                if (Q >= Convert.ToDouble(Maximum))
                {
                    Q = Convert.ToDouble(Maximum);
                }
                else if (Q <= Convert.ToDouble(Minimum))
                {
                    Q = Convert.ToDouble(Minimum);
                }

                // The f1 format also hides floating-point error from adding 0.1, so 0.2 + 0.1,
                // which is 0.30000000000000004 as a double, shows as 0.3.
                Text = Q.ToString("f1");
            }
            else
            {
                Q = Q - increment;
                if (Q <= Convert.ToDouble(Minimum))
                {
                    Q = Convert.ToDouble(Minimum);
                }
                else if (Q >= Convert.ToDouble(Maximum))
                {
                    Q = Convert.ToDouble(Maximum);
                }
                Text = Q.ToString("f1");
            }
        }
        /// <summary>
        /// 高通频率鼠标滚轮事件
        /// </summary>
        /// <param name="e"></param>
        public void MouseWheelHpfType_Fre(MouseWheelEventArgs e)
        {
            // Text that is not a number, such as OFF, is treated as Minimum, so scrolling up from
            // OFF starts at the bottom of the range.
            double temp = 0;
            if (!double.TryParse(Text, out temp))
            {
                temp = Convert.ToDouble(Minimum);
            }
            double pos = PublicFuntion_Common.CalcXPos6(Convert.ToDouble(Minimum), Convert.ToDouble(Maximum), temp, (Convert.ToDouble(Maximum) - Convert.ToDouble(Minimum)));
            double freqvalue;
            if (e.Delta > 0)
            {
                pos = pos + 120;
                if (pos > Convert.ToDouble(Maximum))
                {
                    pos = Convert.ToDouble(Maximum);
                }
                freqvalue = Math.Round(PublicFuntion_Common.CalcFreq6(pos - Convert.ToDouble(Minimum), Convert.ToDouble(Minimum), Convert.ToDouble(Maximum), (Convert.ToDouble(Maximum) - Convert.ToDouble(Minimum))));
                if (freqvalue - temp < 1)
                {
                    if (freqvalue < Convert.ToDouble(Maximum))
                    {
                        if (freqvalue >= Convert.ToDouble(Minimum))
                        {
                            freqvalue = freqvalue + 1;
                        }
                        else
                        {
                            freqvalue = Convert.ToDouble(Minimum) + 1;
                        }
                    }
                    else
                    {
                        freqvalue = Convert.ToInt32(Maximum);
                    }
                }
                Text = freqvalue.ToString();
            }
            else
            {
                pos = pos - 120;
                if (pos < Convert.ToDouble(Minimum))
                {
                    pos = Convert.ToDouble(Minimum);
                }
                freqvalue = Math.Round(PublicFuntion_Common.CalcFreq6(pos - Convert.ToDouble(Minimum), Convert.ToDouble(Minimum), Convert.ToDouble(Maximum), (Convert.ToDouble(Maximum) - Convert.ToDouble(Minimum))));
                if (temp - freqvalue < 1)
                {
                    if (freqvalue > Convert.ToDouble(Minimum))
                    {
                        freqvalue = freqvalue - 1;
                    }
                    else
                    {
                        freqvalue = Convert.ToInt32(Minimum);
                    }
                }
                // Reaching Minimum on the way down shows OFF instead of the number: the numeric
                // text is written first and then replaced, so two text changes fire and inputBuff
                // ends up holding OFF, which NumericBox_LostFocus keeps. For example, with Minimum
                // 20 and the text at 21, a result of 20 is not above Minimum and becomes OFF.
                if (freqvalue > Convert.ToDouble(Minimum))
                {
                    Text = freqvalue.ToString();
                }
                else
                {
                    Text = freqvalue.ToString();
                    Text = "OFF";
                }
            }

        }
        /// <summary>
        /// 低通频率鼠标滚轮事件
        /// </summary>
        /// <param name="e"></param>
        public void MouseWheelLpfType_Fre(MouseWheelEventArgs e)
        {
            // Mirror of the high-pass handler: text that is not a number, such as OFF, is treated
            // as Maximum, so scrolling down from OFF starts at the top of the range.
            double temp = 0;
            if (!double.TryParse(Text, out temp))
            {
                temp = Convert.ToDouble(Maximum);
            }
            double pos = PublicFuntion_Common.CalcXPos6(Convert.ToDouble(Minimum), Convert.ToDouble(Maximum), temp, (Convert.ToDouble(Maximum) - Convert.ToDouble(Minimum)));
            double freqvalue;
            if (e.Delta > 0)
            {
                pos = pos + 120;
                if (pos > Convert.ToDouble(Maximum))
                {
                    pos = Convert.ToDouble(Maximum);
                }
                freqvalue = Math.Round(PublicFuntion_Common.CalcFreq6(pos - Convert.ToDouble(Minimum), Convert.ToDouble(Minimum), Convert.ToDouble(Maximum), (Convert.ToDouble(Maximum) - Convert.ToDouble(Minimum))));
                if (freqvalue - temp < 1)
                {
                    if (freqvalue < Convert.ToDouble(Maximum))
                    {
                        if (freqvalue >= Convert.ToDouble(Minimum))
                        {
                            freqvalue = freqvalue + 1;
                        }
                        else
                        {
                            freqvalue = Convert.ToDouble(Minimum) + 1;
                        }
                    }
                    else
                    {
                        freqvalue = Convert.ToInt32(Maximum);
                    }
                }
                // Reaching Maximum on the way up shows OFF, written after the number as in the
                // high-pass handler; the downward branch has no OFF case and always writes the
                // number.
                if (freqvalue < Convert.ToDouble(Maximum))
                {
                    Text = freqvalue.ToString();
                }
                else
                {
                    Text = freqvalue.ToString();
                    Text = "OFF";
                }

            }
            else
            {
                pos = pos - 120;
                if (pos < Convert.ToDouble(Minimum))
                {
                    pos = Convert.ToDouble(Minimum);
                }
                freqvalue = Math.Round(PublicFuntion_Common.CalcFreq6(pos - Convert.ToDouble(Minimum), Convert.ToDouble(Minimum), Convert.ToDouble(Maximum), (Convert.ToDouble(Maximum) - Convert.ToDouble(Minimum))));
                if (temp - freqvalue < 1)
                {
                    if (freqvalue > Convert.ToDouble(Minimum))
                    {
                        freqvalue = freqvalue - 1;
                    }
                    else
                    {
                        freqvalue = Convert.ToInt32(Minimum);
                    }
                }

                Text = freqvalue.ToString();
            }
        }

        /// <summary>
        /// Steps through a fixed table: 2 from 2 to under 8, 4 from 8 to under 16, and 8 from 16 to
        /// 32 inclusive, so upward notches visit 2, 4, 6, 8, 12, 16, 24, 32. Values outside 2 to 32
        /// get a step of 0 and are only clamped. The step is chosen before moving, so 8 goes down
        /// by 4 to 4 and 16 goes down by 8 to 8.
        /// </summary>
        public void MouseWheelType_Atk(MouseWheelEventArgs e)
        {
            double A = Convert.ToDouble(Text);
            double increment = 0.0;

            if (A >= 2 && A < 4)
            {
                increment = 2;
            }
            else if (A >= 4 && A < 6)
            {
                increment = 2;
            }
            else if (A >= 6 && A < 8)
            {
                increment = 2;
            }
            else if (A >= 8 && A < 12)
            {
                increment = 4;
            }
            else if (A >= 12 && A < 16)
            {
                increment = 4;
            }
            else if (A >= 16 && A < 24)
            {
                increment = 8;
            }
            else if (A >= 24 && A <= 32)
            {
                increment = 8;
            }


            if (e.Delta > 0)
            {
                A = A + increment;
                if (A >= Convert.ToDouble(Maximum))
                {
                    A = Convert.ToDouble(Maximum);
                }
                else if (A <= Convert.ToDouble(Minimum))
                {
                    A = Convert.ToDouble(Minimum);
                }

                Text = A.ToString();
            }
            else
            {
                A = A - increment;
                if (A <= Convert.ToDouble(Minimum))
                {
                    A = Convert.ToDouble(Minimum);
                }
                else if (A >= Convert.ToDouble(Maximum))
                {
                    A = Convert.ToDouble(Maximum);
                }

                Text = A.ToString();
            }
        }
        #endregion

        #region 对方向键盘事件的响应
        /// <summary>
        /// Runs before OnKeyDown and routes Up and Down presses by Type; it also sets isSend, which
        /// OnKeyDown and OnTextChanged depend on. Arrows step types 1 and 2 linearly by
        /// KeyDownUpAndDownValue, not through the wheel's scales. Type is matched by its string
        /// form, as in OnMouseWheel.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            switch (Type.ToString())
            {
                case "0":
                    OnPreviewKeyDownByNormal(e);
                    break;
                case "1":
                    OnPreviewKeyDownByNormal(e);
                    break;
                case "2":
                    OnPreviewKeyDownByNormal(e);
                    break;
				case "3":
					OnPreviewKeyDownByHpf(e);break;
				case "4":
					OnPreviewKeyDownByLpf(e);break;
				case "5":
					OnPreviewKeyDownByAks(e);break;
                    default:
                    break;
            }
        }
        /// <summary>
        /// Arrow keys parse Text into Value and step it by KeyDownUpAndDownValue, clamping at the
        /// bounds as the wheel's type 0 mode does; a value already outside the range is only
        /// snapped back. Any other key clears isSend, so the character it types is not buffered
        /// until OnKeyUp sets the flag again.
        /// </summary>
        private void OnPreviewKeyDownByNormal(KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                isSend = true;
                if (!Text.Equals("") && !Text.Equals("-") && !Text.Contains(" "))
                {
                    Value = Convert.ToDecimal(Text);
                    if (Value <= Maximum && Value >= Minimum)
                    {
                        if (e.Key == Key.Down)
                        {
                            if (Value - KeyDownUpAndDownValue <= Minimum)
                            {
                                Value = Minimum;
                            }
                            else
                            {
                                Value = Value - KeyDownUpAndDownValue;
                            }
                        }
                        else if (e.Key == Key.Up)
                        {
                            if (Value + KeyDownUpAndDownValue >= Maximum)
                            {
                                Value = Maximum;
                            }
                            else
                            {
                                Value = Value + KeyDownUpAndDownValue;
                            }
                        }
                    }
                    else
                    {
                        if (Value > Maximum)
                        {
                            Value = Maximum;
                        }
                        else if (Value < Minimum)
                        {
                            Value = Minimum;
                        }
                    }
                }
            }
            else
            {
                isSend = false;
            }
        }
        /// <summary>
        /// Like the plain arrow handler, but text that does not parse, such as OFF, starts from
        /// Minimum, and a step that reaches or passes Minimum shows OFF while Value holds Minimum.
        /// With Minimum 20 and step 10, Up from OFF gives 30 and Down from 25 gives OFF.
        /// </summary>
        private void OnPreviewKeyDownByHpf(KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                isSend = true;
                if (!Text.Equals("") && !Text.Equals("-") && !Text.Contains(" "))
                {
                    decimal tempValue = default(decimal);
                    if (!decimal.TryParse(Text, out tempValue))
                    {
                        tempValue = Minimum;
                    }
                    Value = tempValue;
                    if (Value <= Maximum && Value >= Minimum)
                    {
                        if (e.Key == Key.Down)
                        {
                            if (Value - KeyDownUpAndDownValue <= Minimum)
                            {
                                Value = Minimum;
                                Text = "OFF";
                            }
                            else
                            {
                                Value = Value - KeyDownUpAndDownValue;
                            }
                        }
                        else if (e.Key == Key.Up)
                        {
                            if (Value + KeyDownUpAndDownValue >= Maximum)
                            {
                                Value = Maximum;
                            }
                            else
                            {
                                Value = Value + KeyDownUpAndDownValue;
                            }
                        }
                    }
                    else
                    {
                        if (Value > Maximum)
                        {
                            Value = Maximum;
                        }
                        else if (Value < Minimum)
                        {
                            Value = Minimum;
                            Text = "OFF";
                        }
                    }
                }
            }
            else
            {
                isSend = false;
            }
        }
        /// <summary>
        /// Mirror image for the upper end: unparseable text starts from Maximum, and a step that
        /// reaches or passes Maximum sets Value to Maximum and shows OFF. With Maximum 20000 and
        /// step 100, Down from OFF gives 19900.
        /// </summary>
        private void OnPreviewKeyDownByLpf(KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                isSend = true;
                if (!Text.Equals("") && !Text.Equals("-") && !Text.Contains(" "))
                {
                    decimal tempValue = default(decimal);
                    if (!decimal.TryParse(Text, out tempValue))
                    {
                        tempValue = Maximum;
                    }
                    Value = tempValue;
                    if (Value <= Maximum && Value >= Minimum)
                    {
                        if (e.Key == Key.Down)
                        {
                            if (Value - KeyDownUpAndDownValue <= Minimum)
                            {
                                Value = Minimum;
                            }
                            else
                            {
                                Value = Value - KeyDownUpAndDownValue;
                            }
                        }
                        else if (e.Key == Key.Up)
                        {
                            if (Value + KeyDownUpAndDownValue >= Maximum)
                            {
                                Value = Maximum;
                                Text = "OFF";
                            }
                            else
                            {
                                Value = Value + KeyDownUpAndDownValue;
                            }
                        }
                    }
                    else
                    {
                        if (Value > Maximum)
                        {
                            Value = Maximum;
                            Text = "OFF";
                        }
                        else if (Value < Minimum)
                        {
                            Value = Minimum;
                        }
                    }
                }
            }
            else
            {
                isSend = false;
            }
        }
        /// <summary>
        /// Steps the text by the same 2, 4, 8 table as the wheel's type 5 handler, writing Text
        /// directly so Value changes only when the buffered text is committed. Unlike the other
        /// arrow handlers, keys other than Up and Down leave isSend unchanged here.
        /// </summary>
        private void OnPreviewKeyDownByAks(KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                isSend = true;
                if (Text.Equals("") || Text.Equals("-") || Text.Contains(" "))
                {
                    return;
                }
                double AKSStep = Convert.ToDouble(Text);
                double increment = 0.0;

                if (AKSStep >= 2 && AKSStep < 4)
                {
                    increment = 2;
                }
                else if (AKSStep >= 4 && AKSStep < 6)
                {
                    increment = 2;
                }
                else if (AKSStep >= 6 && AKSStep < 8)
                {
                    increment = 2;
                }
                else if (AKSStep >= 8 && AKSStep < 12)
                {
                    increment = 4;
                }
                else if (AKSStep >= 12 && AKSStep < 16)
                {
                    increment = 4;
                }
                else if (AKSStep >= 16 && AKSStep < 24)
                {
                    increment = 8;
                }
                else if (AKSStep >= 24 && AKSStep <= 32)
                {
                    increment = 8;
                }

                if (e.Key == Key.Up)
                {
                    AKSStep = AKSStep + increment;
                    if (AKSStep >= Convert.ToDouble(Maximum))
                    {
                        AKSStep = Convert.ToDouble(Maximum);
                    }
                    else if (AKSStep <= Convert.ToDouble(Minimum))
                    {
                        AKSStep = Convert.ToDouble(Minimum);
                    }

                    Text = AKSStep.ToString();
                }
                else if (e.Key == Key.Down)
                {
                    AKSStep = AKSStep - increment;
                    if (AKSStep <= Convert.ToDouble(Minimum))
                    {
                        AKSStep = Convert.ToDouble(Minimum);
                    }
                    else if (AKSStep >= Convert.ToDouble(Maximum))
                    {
                        AKSStep = Convert.ToDouble(Maximum);
                    }

                    Text = AKSStep.ToString();
                }
            }
        }
        /// <summary>
        /// Sets isSend again after each key release, ending the span in which typed characters are
        /// kept out of inputBuff.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            isSend = true;
        }
        #endregion
        #region 文本检测
        /// <summary>
        /// Converts the text, rounds it to DecimalPlaces, clamps it and stores it in Value, which
        /// rewrites Text. Math.Round on decimals rounds halves to even, so with one place 2.25
        /// becomes 2.2 and 2.35 becomes 2.4. Clamping is skipped when both bounds are 0; with
        /// Minimum 0, Maximum 10 and one place, 12.34 rounds to 12.3 and ends as Value 10. Returns
        /// false when conversion throws, so Enter leaves inputBuff unchanged.
        /// </summary>
        private bool TextCheck(string input)
        {
            try
            {
                decimal value = Convert.ToDecimal(input);
                if (DecimalPlaces > 0)
                {
                    value = Math.Round(value, DecimalPlaces);
                }

                if (Minimum != 0 || Maximum != 0)
                {
                    if (value < Minimum)
                    {
                        value = Minimum;
                    }
                    else if (value > Maximum)
                    {
                        value = Maximum;
                    }
                }
                Value = value;

            }
            catch
            {
                // A failed conversion resets Value to Minimum, except while the text reads O, OF
                // or OFF, so an OFF display, whole or partial, keeps its Value.
                if (!(Text.Equals("OF") || Text.Equals("O") || Text.Equals("OFF")))
                {
                    Value = Minimum;
                }
                return false;
            }

            return true;
        }
        #endregion

        #region 鼠标左键双击事件
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // Selects the whole text before the base handler runs, so the next typed character can
            // replace the entire number.
            this.SelectAll();//全选
            base.OnMouseDoubleClick(e);
        }
        #endregion
        #endregion
    }
}
