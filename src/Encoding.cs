namespace Holo
{
    using System;
    using System.Data;
    using StringBuilder = System.Text.StringBuilder;

    // The client's number formats. B64: a fixed count of characters, each 64 plus 6 bits, the most significant first.
    // VL64: the first character is 64 plus the lowest two bits, 4 for a negative number and 8 times the count of characters;
    // each further character is 64 plus the next 6 bits, lowest first.
    public static class Encoding
    {
        public static string encodeB64(int value, int length)
        {
            char[] chars = new char[length];
            for (int i = length - 1; i >= 0; i--, value >>= 6)
            {
                chars[i] = (char)(64 + (value & 63));
            }
            return new string(chars);
        }

        public static int decodeB64(string data)
        {
            int value = 0;
            foreach (char c in data)
            {
                value = (value << 6) + (c - 64);
            }
            return value;
        }

        public static string encodeVL64(int value)
        {
            string rest = "";
            for (int bits = Math.Abs(value) >> 2; bits > 0; bits >>= 6)
            {
                rest += (char)(64 + (bits & 63));
            }
            return (char)(64 + (Math.Abs(value) & 3) + (value < 0 ? 4 : 0) + ((rest.Length + 1) << 3)) + rest;
        }

        // A table of numbers: the count of rows, then each row's values.
        public static string encodeVL64Rows(DataTable table)
        {
            StringBuilder builder = new StringBuilder(encodeVL64(table.Rows.Count));
            foreach (DataRow row in table.Rows)
            {
                foreach (object value in row.ItemArray)
                {
                    builder.Append(encodeVL64(Convert.ToInt32(value)));
                }
            }
            return builder.ToString();
        }

        public static int decodeVL64(string data)
        {
            int value = data[0] & 3;
            for (int i = 1, shift = 2; i < ((data[0] >> 3) & 7); i++, shift += 6)
            {
                value |= (data[i] & 63) << shift;
            }
            return (data[0] & 4) != 0 ? -value : value;
        }
    }
}
