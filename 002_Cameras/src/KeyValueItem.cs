/*
 * Pairs a display text with a value, both stored as object, for lists such as Enumeration.Items;
 * ToString shows the text.
 */
using System.Dynamic;

namespace Cameras
{
    public class KeyValueItem
    {
        public KeyValueItem()
        {

        }

        /// <summary>
        /// keyValueItem构造函数，输入字符串、无符号整型对
        /// </summary>
        /// <param name="text"></param>
        /// <param name="value"></param>
        public KeyValueItem(string text, uint value)
        {
            Text = text;
            Value = value;
        }

        public KeyValueItem(string text, string value)
       {
            Text = text;
            Value = value;
        }

        /// <summary>
        /// General overload for any pair of objects; the two typed overloads above cover
        /// string-uint and string-string pairs.
        /// </summary>
        public KeyValueItem(object text, object value)
        {
            Text = text;
            Value = value;
        }

        /// <summary>
        /// 字符文本
        /// </summary>
        public object Text { get; set; }

        /// <summary>
        /// 文本对应的值
        /// </summary>
        public object Value { get; set; }

        public override string ToString()
        {
            // Throws NullReferenceException when Text is null, for example after the parameterless
            // constructor.
            return Text.ToString();
        }
    }
}
