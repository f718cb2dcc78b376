/*
 * Gives payment page models a check of whether the user can pay: it needs a primary payment
 * account that has a service account id, and then ProceedAgreement gives the final answer.
 */
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Services;
using System;
using System.Threading.Tasks;

namespace CALDAZA.UI.Mobile.PageModels.Payments
{
    public abstract class PaymentBaseModel : BasePageModel
    {
        #region Methods

        public async Task<bool> HasValidPaymentMethods()
        {
            PaymentAccount primaryAccountObject = Services.AccountService.GetPrimaryPaymentAccount;
            bool hasPrimaryAccount = false;
            // A missing account and a blank ServiceAccountId both count as no primary account, so
            // ProceedAgreement is never called for them.
            if (primaryAccountObject != null)
            {
                hasPrimaryAccount = !string.IsNullOrEmpty(primaryAccountObject?.ServiceAccountId);
            }
            //Return if there is no Primary account.
            if (!hasPrimaryAccount)
                return false;
            //Else get the account details.
            return (await ProceedAgreement());
        }

        #endregion

    }
}
