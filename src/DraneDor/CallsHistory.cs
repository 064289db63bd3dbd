/*
 * Keeps a most-recent-first list of up to 20 calls, each a phone and a direction, where a repeated
 * call moves to the front instead of being added twice.
 */
using System.Collections;

namespace DraneDor
{
    public class CallsHistory
    {
        public ArrayList calls = new ArrayList();

        public CallsHistory()
        {
        }

        public void Add(string phone, bool is_incoming)
        {
            if (StringUtils.IsEmptyString(phone))
                return;
            if (phone.StartsWith("CO"))
                return;

            CallsHistoryRecord rec;
            rec.phone = phone;
            rec.is_incoming = is_incoming;

            int i = 0;
            while (i < calls.Count)
            {
                if ((((CallsHistoryRecord)calls[i]).phone == rec.phone) &&
                    (((CallsHistoryRecord)calls[i]).is_incoming == rec.is_incoming))
                {
                    // i is not advanced after a removal because the next record shifts into index
                    // i.
                    calls.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }

            calls.Insert(0, rec);

            int iMAX = 20;

            // Example: with 20 records, a new phone makes 21, so RemoveRange(20, 1) drops the
            // oldest.
            if (calls.Count > iMAX)
            {
                calls.RemoveRange(iMAX, calls.Count - iMAX);
            }
        }
    }
}
