/*
 * Restricts a WPF text box to numbers between Minimum and Maximum with at most DecimalPlaces
 * decimals. OnKeyDown lets through only digits, one point and a leading minus. OnTextChanged then
 * removes any inserted text that leaves the content unparsable or out of range, and remembers each
 * complete number in inputBuff. Pressing Enter or leaving the box runs TextCheck, which rounds and
 * clamps the number and stores it in Value; every write to Value rewrites Text through the
 * coercion callback. The mouse wheel and the Up/Down keys step Value by their own increments, and
 * every handler sets the isSend flag for other code to read.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace KA_Upgrade.PublicFunction
{
    class PublicFuntion_NumericTextBox1 : System.Windows.Controls.TextBox
    {
        #region 属性设置

        /// <summary>
        /// 是否更新画图
        /// </summary>
        public bool isRefreshCurve = false;

        /// <summary>
        /// 小数位数
        /// </summary>
        [System.ComponentModel.Description("小数位数,0表示不能输入小数")]
        [System.ComponentModel.Category("输入设置")]
        public UInt16 DecimalPlaces
        {
            // Read by OnKeyDown to cap the digits after the point and by TextCheck for rounding; 0
            // blocks the point key entirely.
            get { return (UInt16)GetValue(DecimalProperty); }
            set { SetValue(DecimalProperty, value); }
        }

        /// <summary>
        /// 最大值
        /// </summary>
        [System.ComponentModel.Description("可输入的最大值")]
        [System.ComponentModel.Category("输入设置")]
        [System.ComponentModel.DefaultValue(0)]
        public decimal Maximum
        {
            // Upper limit, used both while typing and when committing; it is registered without
            // metadata, so it is 0 until set.
            get { return (decimal)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// 最小值
        /// </summary>
        [System.ComponentModel.Description("可输入的最小值")]
        [System.ComponentModel.Category("输入设置")]
        [System.ComponentModel.DefaultValue(0)]
        public decimal Minimum
        {
            // Lower limit; only a negative Minimum lets the minus key through in OnKeyDown. When
            // Minimum and Maximum are both 0, TextCheck does no clamping.
            get { return (decimal)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// 数字值
        /// </summary>
        [System.ComponentModel.Description("数值")]
        [System.ComponentModel.Category("输入设置")]
        [System.ComponentModel.DefaultValue(0)]
        public decimal Value
        {
            // Every write passes through the coercion callback, which copies the number into Text,
            // so the wheel, arrow and commit paths change the display only through this setter.
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }


        [System.ComponentModel.Description("鼠标滚轮值")]
        [System.ComponentModel.Category("鼠标滚轮设置")]
        [System.ComponentModel.DefaultValue(0)]
        public decimal MouseWheelValue
        {
            // Amount added or subtracted per wheel event in OnMouseWheel, however far the wheel
            // turned.
            get { return (decimal)GetValue(MouseWheelProperty); }
            set { SetValue(MouseWheelProperty, value); }
        }

        [System.ComponentModel.Description("方向键盘按下改变布景")]
        [System.ComponentModel.Category("方向键盘按下改变布景")]
        [System.ComponentModel.DefaultValue(0)]
        public decimal KeyDownUpAndDownValue
        {
            // Amount added or subtracted per Up or Down key press in OnPreviewKeyDown.
            get { return (decimal)GetValue(KeyDownUpAndDownProperty); }
            set { SetValue(KeyDownUpAndDownProperty, value); }
        }


        /// <summary>
        /// 是否向底层发送 1 为发送，0为不发送
        /// </summary>
        public bool isSend = true;

        /// <summary>
        /// Last text accepted as a complete number by OnTextChanged or by Enter;
        /// NumericBox_LostFocus commits it, so a box left empty or holding only "-" falls back to
        /// this earlier value.
        /// </summary>
        public string inputBuff = String.Empty;

        #endregion

        #region 编辑设置

        /// <summary>
        /// 重新定义文本框可输入的内容
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.Browsable(false)]
        public new String Text
        {
            // Hidden from the designer and from code completion but still forwards to the base
            // text, which the handlers below read and rewrite.
            get { return base.Text; }
            set { base.Text = value; }
        }

        /// <summary>
        /// 定义自动跟踪属性
        /// </summary>
        public static readonly DependencyProperty DecimalProperty = DependencyProperty.Register("DecimalPlaces", typeof(System.UInt16), typeof(PublicFuntion_NumericTextBox1));

        /// <summary>
        /// 定义最大值的属性
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(decimal), typeof(PublicFuntion_NumericTextBox1));

        /// <summary>
        /// 定义最小值属性
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(decimal), typeof(PublicFuntion_NumericTextBox1));
        
        /// <summary>
        /// 当前值属性，值被强制时同步改写Text
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(decimal), typeof(PublicFuntion_NumericTextBox1),
        new PropertyMetadata((decimal)0, null, new CoerceValueCallback(OnValueChanged)));


        /// <summary>
        /// 鼠标滚轮加减的值
        /// </summary>
        public static readonly DependencyProperty MouseWheelProperty = DependencyProperty.Register("MouseWheelNum", typeof(decimal), typeof(PublicFuntion_NumericTextBox1));

        /// <summary>
        /// 方向键盘加减
        /// </summary>
        public static readonly DependencyProperty KeyDownUpAndDownProperty = DependencyProperty.Register("KeyDownUpAndDownNum", typeof(decimal), typeof(PublicFuntion_NumericTextBox1));


        //构造函数
        public PublicFuntion_NumericTextBox1()
        {
            // Removing the context menu takes away its cut, copy and paste commands.
            ContextMenu = null;//禁用文本框右键菜单

            // Commits the last accepted entry when focus moves away.
            this.LostFocus += NumericBox_LostFocus;//焦点离开函数

        }

        /// <summary>
        /// 数字选择框值改变时变化触发重写Text
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="baseValue">值的类型</param>
        /// <returns></returns>
        private static object OnValueChanged(DependencyObject d, object baseValue)
        {
            // Returns the value unchanged; its only effect is writing the value into Text, e.g.
            // Value = 2.5m sets Text to "2.5", which in turn runs OnTextChanged on the new
            // content.
            decimal v = (decimal)baseValue;
            (d as PublicFuntion_NumericTextBox1).Text = v.ToString();
            return v;

        }


        private void NumericBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Uses inputBuff rather than Text so unfinished content is ignored; TextCheck rounds
            // and clamps as it converts.
            if (TextCheck(inputBuff))
            {
                Value = Convert.ToDecimal(inputBuff);
            }
        }

        /// <summary>
        /// 文本内容改变函数
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            //获取文本框内容的变化
            System.Windows.Controls.TextChange[] changes = new System.Windows.Controls.TextChange[e.Changes.Count];
            e.Changes.CopyTo(changes, 0);

            // Only the first change is examined; a typed character or a paste arrives as a single
            // change at this offset.
            int offset = changes[0].Offset;

            // Only insertions are checked, so deletions, including clearing the box, are always
            // kept.
            if (changes[0].AddedLength > 0)
            {
                //输入值超出界限
                Double val = 0;

                // The whole range is negative here. Input must parse, contain no spaces or commas
                // and not fall below Minimum, and a lone "-" is kept as the start of an entry. The
                // upper limit is left to TextCheck because prefixes pass through it, e.g. with
                // Maximum -5 the text is "-1" on the way to "-10".
                if (Maximum < 0)
                {
                    if ((!Double.TryParse(Text, out val) || Text.Contains(" ") || Text.Contains(",") || Convert.ToDecimal(Text) < Minimum) && Text != "-")
                    {
                        //输入的是非法字符，并且删除掉
                        this.Text = this.Text.Remove(offset, changes[0].AddedLength);
                        // Removing the inserted text raises OnTextChanged again with a deletion,
                        // which passes, and the caret goes back to where the insertion began.
                        Select(offset, 0);
                    }
                }
                else
                {
                    // With a positive Minimum only the upper limit is checked while typing,
                    // because prefixes sit below the minimum, e.g. "1" on the way to "15" when
                    // Minimum is 10.
                    if (Minimum > 0)
                    {
                        if (!Double.TryParse(Text, out val) || Convert.ToDecimal(Text) > Maximum || Text.Contains(" ") || Text.Contains(","))
                        {
                            //输入的是非法字符，并且删除掉
                            this.Text = this.Text.Remove(offset, changes[0].AddedLength);
                            Select(offset, 0);
                        }
                    }
                    else
                    {
                        // The range includes zero, so both limits are checked and only a lone "-"
                        // escapes removal.
                        if (!Double.TryParse(Text, out val) || Convert.ToDecimal(Text) > Maximum || Text.Contains(" ") || Text.Contains(",") || Convert.ToDecimal(Text) < Minimum)
                        {
                            if (Text != "-")
                            {
                                //输入的是非法字符，并且删除掉
                                this.Text = this.Text.Remove(offset, changes[0].AddedLength);
                                Select(offset, 0);
                            }
                        }
                    }
                }
            }

            // Only text that can stand as a finished number is remembered; an empty box, a bare
            // minus or text with spaces keeps the previous inputBuff.
            if (!Text.Equals("") && !Text.Equals("-") && !Text.Contains(" "))
            {
                inputBuff = Text;
            }
           
        }

        /// <summary>
        /// 按键按下函数
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyDown(e);

            //获取小数点位置
            int pntIndex = Text.IndexOf('.');

            //判断按下的是否为enter键
            if (e.Key != Key.Return)
            {

                //不能输入字母
                //判断判断键入的数字是否小数点后位数大于DecimalPlaces，大于则返回,小于则允许输入
                if ((e.Key >= Key.D1 && e.Key <= Key.D9) 
                   || (e.Key >= Key.NumPad1 && e.Key <= Key.NumPad9))
                {
                    //按下的是数字,不发送
                    isSend = false;

                    // A digit after the point is allowed only while fewer than DecimalPlaces
                    // decimals exist. With 2 places, "3.1" gives length 3 minus index 1 minus 1 = 1,
                    // so another digit passes; "3.14" gives 2 and is refused. Digits before the
                    // point always pass.
                    if (pntIndex != -1 && SelectionStart > pntIndex)
                    {
                        if (Text.Length - pntIndex - 1 < DecimalPlaces)
                        {
                            e.Handled = false;
                            return;
                        }
                    }
                    else
                    {
                        e.Handled = false;
                        return;
                    }

                }
                else if (e.Key == Key.D0 || e.Key == Key.NumPad0)
                {

                     // 按下的是数字 0 ,不发送
                    isSend = false;

                    // A zero anywhere but the start passes unless the text begins with 0, which
                    // keeps entries like "00" out; after a leading "0." it passes only while
                    // decimal places remain.
                    if (SelectionStart > 0)
                    {
                        if (Text.Substring(0, 1) != "0")
                        {
                            e.Handled = false;
                            return;
                        }
                        else
                        {

                            if (pntIndex == 1)
                            {
                                if (Text.Length - pntIndex - 1 < DecimalPlaces)
                                {
                                    e.Handled = false;
                                    return;
                                }
                            }
                        }
                        
                    }
                    else
                    {
                        e.Handled = false;
                        return;
                    }
                   

                }
                else if (e.Key == Key.Decimal || e.Key == Key.OemPeriod)
                {
                    //小数点等于-1表示第一次输入小数点
                    if (pntIndex == -1 && DecimalPlaces > 0)
                    {
                        //按下的是小数点,不发送
                        isSend = false;

                        // The point key passes only once and only when DecimalPlaces is above 0;
                        // typed at the very start, it first puts a 0 in place of any selection
                        // and the caret after it, so "12" becomes "0.12".
                        if (SelectionStart == 0)
                        {
                            Text = "0" + Text.Remove(0, SelectionLength);
                            SelectionStart = 1;
                        }
                        e.Handled = false;
                        return;

                    }
                }
                else if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
                {

                    isSend = false;

                     //最小值小于0，且没有负号，且第一次输入为符号
                    if (Minimum < 0 && Text.IndexOf('-') == -1 && SelectionStart == 0)
                    {
                        e.Handled = false;
                        return;
                    }

                }

                // Every key not let through above, letters included, is marked handled.
                e.Handled = true;

            }
            else
            {

                //判断数值是否合法，如果合法，则记录本次输入值
                if (!Text.Equals("") && !Text.Equals("-") && !Text.Contains(" "))
                {
                    if (TextCheck(Text))
                    {
                        inputBuff = Text;

                        isSend = true;
                    }
                }
            }

        }

        /// <summary>
        /// 鼠标滚轮函数改变布景
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            // Wheel changes are always flagged for sending.
            isSend = true;

            if (!Text.Equals("") && !Text.Equals("-") && !Text.Contains(" "))
            {

                // The shown text is first taken as Value, so the step starts from what is
                // displayed. Steps stop at the limits: with Minimum 0, Maximum 10 and a step of 3,
                // Value 9 goes up to 10, not 12.
                Value = Convert.ToDecimal(Text);

                if (Value <= Maximum && Value >= Minimum)
                {
                    if (e.Delta > 0) //滚轮向上
                    {
                        if (Value + MouseWheelValue >= Maximum)
                        {
                            Value = Maximum;
                            return;
                        }
                        else
                        {
                            Value += MouseWheelValue;
                            return;
                        }

                    }
                    else //滚轮向下
                    {
                        if (Value - MouseWheelValue <= Minimum)
                        {
                            Value = Minimum;
                            return;
                        }
                        else
                        {
                            Value -= MouseWheelValue;
                            return;
                        }
                    }
                }
                 else
                {
                    // A value already outside the range snaps to the nearer limit instead of
                    // stepping.
                    if (Value > Maximum)
                    {
                        Value = Maximum;
                        return;
                    }
                    else if (Value < Minimum)
                    {
                        Value = Minimum;
                        return;
                    }
                }
            }
        }


        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Handled in the preview so the arrows change the number before the text box's own key
            // handling. Stepping and clamping mirror OnMouseWheel, e.g. Value 1 with a step of 2
            // and Minimum 0 goes down to 0.
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                isSend = true;

                if (!Text.Equals("") && !Text.Equals("-") && !Text.Contains(" "))
                {
                    Value = Convert.ToDecimal(Text);

                    if (Value <= Maximum && Value >= Minimum)
                    {
                        if (e.Key == Key.Down) //按下下方向键
                        {

                            if (Value - KeyDownUpAndDownValue <= Minimum)
                            {
                                Value = Minimum;
                                return;
                            }
                            else
                            {
                                Value -= KeyDownUpAndDownValue;
                                return;
                            }
                        }
                        else
                        {
                            if (e.Key == Key.Up) //按下上方向键
                            {
                                if (Value + KeyDownUpAndDownValue >= Maximum)
                                {
                                    Value = Maximum;
                                    return;
                                }
                                else
                                {
                                    Value += KeyDownUpAndDownValue;
                                    return;
                                }

                            }
                        }
                    }
                    else
                    {
                        if (Value > Maximum)
                        {
                            Value = Maximum;
                            return;
                        }
                        else if (Value < Minimum)
                        {
                            Value = Minimum;
                            return;
                        }
                    }

                }
            }
            else {
                // Any other key clears the flag before OnKeyDown sees it.
                isSend = false;
            }

        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            // Every key release sets the flag again, including the release of digit keys.
            isSend = true;
        }

        /// <summary>
        /// 文本合法性检测
        /// </summary>
        /// <param name="input">文本框当前值</param>
        /// <returns></returns>
        bool TextCheck(string input)
        {

            // Converts using the current culture's number format, then rounds to DecimalPlaces
            // with Math.Round's default round-to-even rule, e.g. 2.345 with 2 places gives 2.34.
            // It clamps to the limits unless both are 0 and writes the result straight into Value.
            // Text that does not convert sets Value to Minimum and returns false.
            try
            {
                decimal num = Convert.ToDecimal(input);

                //小数点保留位数
                num = Math.Round(num, DecimalPlaces);

                //判断输入的值是否超出限制
                if (Minimum != 0 || Maximum != 0)
                {
                    if (num < Minimum)
                    {
                        num = Minimum;
                    }
                    else if (num > Maximum)
                    {
                        num = Maximum;
                    }
                }

                Value = num;
            }
            catch
            {

                Value = Minimum;
                return false;

            }

            return true;
        }

        /// <summary>
        /// 双击全部选择函数
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // Selects the whole number on double-click so it can be typed over.
            SelectAll();
            base.OnMouseDoubleClick(e);
        }
    
        #endregion
    }
}
