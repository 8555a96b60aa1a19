/*
 * Pairs a display name with a typed value, plus an optional description and tag, for lists of
 * selectable options. An option equals either another option with the same value and name, or a
 * bare value equal to its own, and FindByValue relies on this. BaseOptionHelper keeps lists of
 * long-valued options sorted ascending by value, with no duplicate values.
 */
using System.Collections.Generic;

namespace WinDebloat.Options
{
    public class BaseOption<T>
    {
        public string Name { get; set; }
        public T Value { get; set; }
        public string Description {  get; set; }
        public object Tag {  get; set; }

        public BaseOption(string sName, T oValue) : this(sName, oValue, null)
        {
        }

        public BaseOption(string sName, T oValue, string sDescription) : this(sName, oValue, sDescription, null)
        {
        }

        public BaseOption(string sName, T oValue, string sDescription, object oTag)
        {
            this.Name = sName;
            this.Value = oValue;
            this.Description = sDescription;
            this.Tag = oTag;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Hashes on Value alone, which stays consistent with Equals because options that compare
        /// equal always have equal values.
        /// </summary>
        public override int GetHashCode()
        {
            if (Value == null)
            {
                return 0;
            }
            return Value.GetHashCode();
        }

        /// <summary>
        /// Against a non-option, this is true only when obj is a T equal to Value, so null never
        /// matches. Against another option, both Value and Name must be equal, with two nulls
        /// counting as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool bRet = false;
            BaseOption<T> o;

            if (obj == null || !(obj is BaseOption<T>))
            {
                bRet = (obj is T) && obj.Equals(Value);
            }
            else
            {
                o = (BaseOption<T>)obj;
                if (Value != null)
                {
                    bRet = Value.Equals(o.Value);
                }
                else
                {
                    if (o.Value == null)
                    {
                        bRet = true;
                    }
                }
                if (bRet)
                {
                    if (Name != null)
                    {
                        bRet = Name.Equals(o.Name);
                    }
                    else
                    {
                        bRet = (o.Name == null);
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// Returns the first item whose Equals accepts value, or default(O) when none does; with
        /// BaseOption items this finds an option by its bare value.
        /// </summary>
        public static O FindByValue<O, V>(IList<O> list, V value)
        {
            O oRet;
            oRet = default(O);
            foreach (O o in list)
            {
                if (o.Equals(value))
                {
                    oRet = o;
                    break;
                }
            }
            return oRet;
        }
    }

    public class BaseOptionHelper
    {
        /// <summary>
        /// Expects the list sorted ascending by Value and returns the index just past the last
        /// smaller value, or -1 if the value is already present. For values 1, 3, 7, inserting 5
        /// gives 2 and inserting 3 gives -1; a null or empty list gives 0.
        /// </summary>
        public static int FindIndexToInsertValue(IList<BaseOption<long>> list, long value)
        {
            int iRet = 0;
            int i, count;
            BaseOption<long> currentChild;

            if (list != null && list.Count > 0)
            {
                for (i = 0, count = list.Count; i < count; i++)
                {
                    currentChild = list[i];
                    if (currentChild.Value < value)
                    {
                        iRet = i + 1;
                    }
                    else if (currentChild.Value == value)
                    {
                        iRet = -1;
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return iRet;
        }

        public static void InsertOptionByValue(IList<BaseOption<long>> list, BaseOption<long> option)
        {
            int i = FindIndexToInsertValue(list, option.Value);
            // A duplicate value returns -1 and is silently not inserted.
            if (i >= 0)
            {
                list.Insert(i, option);
            }
        }

        /// <summary>
        /// Runs the same search over a list of any item type, skipping items that are not
        /// BaseOption&lt;long&gt;. For a non-option header followed by options 2 and 8, the value 5
        /// gives 2. A value below every option gives 0, which places it ahead of the header.
        /// </summary>
        public static int FindIndexToInsertValue2<T>(IList<T> list, long value)
        {
            int iRet = 0;
            int i, count;
            BaseOption<long> currentChild;

            if (list != null && list.Count > 0)
            {
                for (i = 0, count = list.Count; i < count; i++)
                {
                    currentChild = list[i] as BaseOption<long>;
                    if (currentChild != null)
                    {
                        if (currentChild.Value < value)
                        {
                            iRet = i + 1;
                        }
                        else if (currentChild.Value == value)
                        {
                            iRet = -1;
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            return iRet;
        }

        public static void InsertOptionByValue2<T>(IList<T> list, T option)
        {
            // Items that are not BaseOption<long> are never inserted.
            BaseOption<long> baseOption = option as BaseOption<long>;
            if (baseOption != null)
            {
                int i = FindIndexToInsertValue2<T>(list, baseOption.Value);
                if (i >= 0)
                {
                    list.Insert(i, option);
                }
            }
        }
    }
}
