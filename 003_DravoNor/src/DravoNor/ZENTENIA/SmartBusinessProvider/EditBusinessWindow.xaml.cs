/*
 * A dialog for editing a business's name and status, bound to itself, where edits go to a working
 * copy while the entity it was given is kept for change detection. The OK command runs a fixed
 * chain (authority check, input validation, confirmation, database update), and only when all of
 * these pass does it copy the saved values back, log the change and close with a true result.
 * Closing any other way with a changed name or status asks the user first. The user-setting
 * command opens a child dialog on the same working copy.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using DravoNor.ZENTENIA.SmartBusinessProvider.Properties;
using DravoNor.ZENTENIA.SmartBusinessProvider.Util;
using Dalvoria.Util;

namespace DravoNor.ZENTENIA.SmartBusinessProvider
{
    /// <summary>
    /// EditBusinessWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class EditBusinessWindow : Window
    {
        BusinessEntity original = null;
        BusinessEntity business = null;

        /// <summary>
        /// Setting this keeps the passed entity as the original and binds the window to a new
        /// BusinessEntity built from it, so it must be set before the bound properties are read.
        /// </summary>
        internal BusinessEntity Business
        {
            set
            {
                this.original = value;
                this.business = new BusinessEntity(this.original);
            }

            get
            {
                return this.business;
            }
        }

        /// <summary>
        /// Passed to the child dialog as its mode.
        /// </summary>
        public int OperationMode_Edit
        {
            get { return 2; }
        }
        public string BusinessName
        {
            get { return this.Business.Name; }
            set { this.Business.Name = value; }
        }
        public int BusinessStatus
        {
            get { return this.Business.Status; }
            set { this.Business.Status = value; }
        }

        public EditBusinessWindow()
        {
            InitializeComponent();
            this.DataContext = this;

            this.InitializeEvent();
        }

        private void InitializeEvent()
        {
            this.Closing += (s, e) =>
            {
                // A null or false DialogResult means the window is closing without a successful
                // OK, such as by the close button.
                if (!this.DialogResult.HasValue || !this.DialogResult.Value)
                {
                    if ((original.Name != this.BusinessName) || (original.Status != this.BusinessStatus))
                    {
                        var result = MyMessage.ShowConfirmMessage(this.Title, Properties.Resources.ConfirmEditBusiness_Cancel, this);
                        // Declining the confirmation cancels the close and keeps the edits on
                        // screen.
                        e.Cancel = !result;
                    }
                }
            };
        }
        RelayCommand onOK = null;

        public RelayCommand OnOK
        {
            get
            {
                // Created once on first access and reused afterwards.
                this.onOK = this.onOK ?? new RelayCommand(_ =>
                {
                    if (!App.GetCurrent().CheckBusinessAuthority(this, this.Business.Id))
                        return;

                    if (!this.ValidateInputData())
                        return;

                    if (!MyMessage.ShowConfirmMessage(Properties.Resources.EditBusinessWnd_Title, Properties.Resources.ConfirmEditBusiness_UpdateBusiness, this))
                        return;

                    // Any step returning false leaves the dialog open with the working copy
                    // unchanged.
                    if (!this.RegistData())
                        return;

                    // Reached only after the database update succeeds, and the true DialogResult
                    // set below skips the unsaved-changes prompt in Closing.
                    this.business.Copy(ref this.original);

                    // Any status other than Starting or Conducting is logged with the Finished
                    // label.
                    var status = this.BusinessStatus == BusinessEntity.Status_Starting ? Properties.Resources.EditBusinessWnd_Status_Starting :
                        this.BusinessStatus == BusinessEntity.Status_Conducting ? Properties.Resources.EditBusinessWnd_Status_Conducting : Properties.Resources.EditBusinessWnd_Status_Finished;
                    App.Log.I(string.Format(Properties.Resources.M2008, this.BusinessName, status), MyLogger.GetComponent(MethodBase.GetCurrentMethod()));

                    this.DialogResult = true;

                }, _ =>
                {
                    // The name is untrimmed here, so "  " enables OK and is then rejected by
                    // ValidateInputData with the no-name error.
                    return !string.IsNullOrEmpty(this.BusinessName);
                });

                return this.onOK;
            }
        }

        RelayCommand onBusinessUserSet = null;

        public RelayCommand OnBusinessUserSet
        {
            get
            {
                this.onBusinessUserSet = this.onBusinessUserSet ?? new RelayCommand(_ =>
                {
                    if (!App.GetCurrent().CheckBusinessAuthority(this, this.Business.Id))
                        return;

                    // The child dialog gets the working copy, not the original.
                    var setWin = new EditBusinessUserWindow()
                    {
                        Owner = this,
                        Business = this.Business,
                        FormEditMode = this.OperationMode_Edit
                    };

                    setWin.ShowDialog();
                });

                return this.onBusinessUserSet;
            }
        }

        private bool ValidateInputData()
        {
            DatabaseController controller = App.GetCurrent().CurrentData.DB;

            string uiTitle = this.Title + Properties.Resources.Err_Title;
            string errMsg = string.Empty;

            // Checks run in order and only the first failure is reported.
            string name = this.BusinessName.Trim();
            if (string.IsNullOrEmpty(name))
                errMsg = Properties.Resources.ErrEditBusiness_NoName;
            else if (MyRegex.IsUnavailableCharsetForInput(name))
                errMsg = Properties.Resources.ErrEditBusiness_InvalidateUseCharset;
            else if (this.Business.Status == BusinessEntity.Status_Conducting) {
                // 変更後実施中の場合、帳票が登録されていなければエラー
                if (!controller.IsConfigurationForm(this.Business.Id))
                    errMsg = Properties.Resources.ErrEditBusiness_NotChangedStatus;
            }

            if (!string.IsNullOrEmpty(errMsg))
            {
                MyMessage.ShowErrorMessage(uiTitle, errMsg, this);
                return false;
            }

            // 権限確認              
            if (controller.GetBusinessAutorityList(this.Business.Id).Count <= 0)
            {
                return MyMessage.ShowConfirmMessage(Properties.Resources.EditBusinessWnd_Title, Properties.Resources.ConfirmBusiness_NoAuthority, this);
            }

            return true;
        }

        private bool RegistData()
        {
            try
            {
                DatabaseController controller = App.GetCurrent().CurrentData.DB;
                // The trimmed name is written back into the working copy before the update, so the
                // stored and logged names carry no surrounding spaces.
                this.Business.Name = this.Business.Name.Trim();

                controller.UpdateBusiness(this.Business);
            }
            catch (Exception ex)
            {
                var msg = Properties.Resources.ErrEditBusiness_FailedUpdateDatabase;
                App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                MyMessage.ShowErrorMessage(this.Title + Properties.Resources.Err_Title, msg, this);

                // On failure the error is logged and shown, and OK stops before copying back or
                // closing.
                return false;
            }

            return true;
        }
    }
}
