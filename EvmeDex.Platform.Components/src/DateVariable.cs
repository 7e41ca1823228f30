/*
 * A variable kind that holds dates: each override returns a constant, so the component type,
 * dialog item type and value type are fixed and cannot be set.
 */
using System;
using System.ComponentModel;
using EvmeDex.Platform.Answers;

namespace EvmeDex.Platform.Components
{
    public class DateVariable : Variable
    {
        public DateVariable()
        {
        }

        public DateVariable(string name)
            : base(name)
        {
        }

        public DateVariable(DateVariable other, bool readOnly = false)
            : base(other, readOnly)
        {
        }

        public override Component DeepCopy(bool readOnly = false)
        {
            return new DateVariable(this, readOnly);
        }


        public override CompType CompType
        {
            get { return CompType.dateVarType; }
        }

        public override DialogItemType Type
        {
            get { return DialogItemType.DateVariable; }
        }

        /// <summary>
        /// Hidden from property browsing, since the value type is always Date for this variable.
        /// </summary>
        [Browsable(false)]
        public override ValType ValType
        {
            get { return ValType.Date; }
        }
    }
}
