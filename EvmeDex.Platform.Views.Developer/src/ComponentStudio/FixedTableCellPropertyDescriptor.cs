/*
 * Exposes one column position of a FixedTableDataGridRow as a named property, so code working
 * through PropertyDescriptor can read or replace the cell at that index in any row.
 */
using System.ComponentModel;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio {
    public class FixedTableCellPropertyDescriptor : PropertyDescriptor {
        private int _index;

        /// <summary>
        /// The property name comes from FixedTableVM.GetColumnPropertyName for this index, and no
        /// attributes are passed.
        /// </summary>
        public FixedTableCellPropertyDescriptor(int index) : base(FixedTableVM.GetColumnPropertyName(index), null) {
            _index = index;
        }

        public override bool CanResetValue(object component) {
            return false;
        }

        public override System.Type ComponentType {
            get { return null; }
        }

        public override object GetValue(object component) {
            FixedTableDataGridRow row = component as FixedTableDataGridRow;
            // Rows with too few cells yield null instead of throwing; for example, index 3 on a
            // row with 3 cells returns null.
            if (row != null && row.Cells.Count > _index) {
                return row.Cells[_index];
            }
            return null;
        }

        public override void SetValue(object component, object value) {
            FixedTableDataGridRow row = component as FixedTableDataGridRow;
            // Non-row components, out-of-range indexes and values that are not
            // FixedTableDataGridCell are ignored silently.
            if (row != null && row.Cells.Count > _index && value is FixedTableDataGridCell) {
                row.Cells[_index] = (FixedTableDataGridCell)value;
            }
        }

        public override bool IsReadOnly {
            get { return true; }
        }

        public override System.Type PropertyType {
            get { return typeof(string); }
        }

        public override void ResetValue(object component) {
        }

        public override bool ShouldSerializeValue(object component) {
            return false;
        }
    }
}
