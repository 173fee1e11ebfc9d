using System;
using System.Linq;
using System.Windows.Forms;

namespace ODMAManagedArx
{
    /// <summary>
    /// Handles this program's forms that the native half meets while publishing and attaching
    /// underlays.
    /// </summary>
    public class UnderlayFormProcessor
    {
        private bool _publishSaveConfirmationDisabled;

        public static UnderlayFormProcessor Instance { get; internal set; }

        public void DisablePublishSaveConfirmation(bool disable)
        {
            _publishSaveConfirmationDisabled = disable;
        }

        /// <summary>True for the handle of an open form of this program.</summary>
        public bool IsFormRecognized(IntPtr handle)
        {
            return Application.OpenForms.Cast<Form>().Any(f => f.IsHandleCreated && f.Handle == handle);
        }

        /// <summary>While the save confirmation is disabled, answers the form No and closes it.</summary>
        public void ProcessForm(IntPtr handle)
        {
            var form = Control.FromHandle(handle) as Form;
            if (!_publishSaveConfirmationDisabled || form == null) return;
            form.DialogResult = DialogResult.No;
            form.Close();
        }
    }
}
