// Stand-in for Unity's UI InputField: holds the text (kept to the characters its content type allows), onValueChanged and onEndEdit.
using System;
using System.Text;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        string m_Text = "";
        ContentType m_ContentType;
        /// <summary>
        /// Nothing in this stub raises onEndEdit, which Unity raises when editing ends.
        /// </summary>
        SubmitEvent m_OnEndEdit = new SubmitEvent();
        OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public string text
        {
            get { return m_Text; }
            set
            {
                string v = Validate(value ?? "");
                if (v == m_Text) return;
                m_Text = v;
                m_OnValueChanged.Invoke(v);
            }
        }

        // number fields keep digits, a leading minus sign and (decimal) one point
        string Validate(string s)
        {
            bool integer = m_ContentType == ContentType.IntegerNumber || m_ContentType == ContentType.Pin;
            // Alphanumeric, Name and EmailAddress text passes unchanged here, where Unity filters
            // those characters too.
            if (!integer && m_ContentType != ContentType.DecimalNumber) return s;
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                if (char.IsDigit(c) || (c == '-' && sb.Length == 0 && m_ContentType != ContentType.Pin)
                    || (c == '.' && !integer && sb.ToString().IndexOf('.') < 0)) sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
