/*
 * Flags pairing a displayed and a purchased bit per area: each Purchased is its Displayed shifted
 * left once, so SqlDisplayed is 16 and SqlPurchased 32, and RunJobPurchased is 512.
 */
using System;

namespace WelmeVio.BA.Marketing {
  [Flags]
  public enum GranularRestoreMarketingAlertActions {
    None = 0,
    HyperVDisplayed  = 1, HyperVPurchased  = HyperVDisplayed  << 1,
    ExchangeDisplayed= 1 << 2, ExchangePurchased= ExchangeDisplayed << 1,
    SqlDisplayed     = 1 << 4, SqlPurchased     = SqlDisplayed      << 1,
    CreateJobDisplayed=1 << 6, CreateJobPurchased = CreateJobDisplayed << 1,
    RunJobDisplayed  = 1 << 8, RunJobPurchased    = RunJobDisplayed     << 1
  }
}
