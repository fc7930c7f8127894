/*
 * Reports installs and daily use to the official site through HTTP GET calls, keeping progress in
 * the shared config (SSI, LST) and saving it after each success. SubmitInfo only runs the setup
 * report. The setup report repeats on each call until the server answers "ok"; the use report runs
 * at most once per calendar day, judged against LST.
 */
using System;
using Common;

namespace CommunicateToServer
{
    public class StatisticsInfo
    {
        string SoftID = "NR01";
        SoftConfig config = SoftConfig.GetInstance();
        public void SubmitInfo()
        {
            SubmitSetupInfo();
        }


        public void SubmitSetupInfo()
        {
            string result;
            // SSI is set only after an exact "ok" reply, so a failed or different reply leaves the
            // report to be retried on the next call.
            if (!config.SSI)
            {

                result = GetPage.GetGetPage(config.OfficialSite + "/si.ashx?method=1&softid=" + SoftID + "&checkcode=" + Common.DataEncrypt.DESEncode(SoftID) + "&version=" + Tool.GetVersion(), 10000);
                if (result == "ok")
                {
                    config.SSI = true;
                    // Stamping LST here also stops SubmitUseInfo from reporting again on the same
                    // day.
                    config.LST = DateTime.Now.ToString();
                    Common.SoftConfig.Save(config);
                }
            }

        }


        public void SubmitUseInfo()
        {
            DateTime dtLST = Tool.CDate(config.LST);
            string result;
            // Only dates are compared: an LST of yesterday 23:59 against today 00:01 gives 1 day
            // and triggers a report, and any nonzero difference triggers one, including an LST in
            // the future.
            if ((DateTime.Today - dtLST.Date).Days != 0)
            {
                result = GetPage.GetGetPage(config.OfficialSite + "/si.ashx?method=2&softid=" + SoftID + "&checkcode=" + Common.DataEncrypt.DESEncode(SoftID), 10000);
                if (result == "ok")
                {

                    config.LST = DateTime.Now.ToString();
                    Common.SoftConfig.Save(config);

                }
            }

        }
    }
}
