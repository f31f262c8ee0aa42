// Stand-in for the ExcelFinancialFunctions package (namespace Excel.FinancialFunctions), which is
// not served here: only the members that the site calls, handing on to Microsoft.VisualBasic.
using VB = Microsoft.VisualBasic;

namespace Excel.FinancialFunctions
{
    public enum PaymentDue
    {
        EndOfPeriod,
        BeginningOfPeriod
    }

    public static class Financial
    {
        public static double Pmt(double rate, double nper, double pv, double fv, PaymentDue typ)
        {
            return VB.Financial.Pmt(rate, nper, pv, fv, Due(typ));
        }

        public static double Fv(double rate, double nper, double pmt, double pv, PaymentDue typ)
        {
            return VB.Financial.FV(rate, nper, pmt, pv, Due(typ));
        }

        private static VB.DueDate Due(PaymentDue typ)
        {
            return typ == PaymentDue.BeginningOfPeriod ? VB.DueDate.BegOfPeriod : VB.DueDate.EndOfPeriod;
        }
    }
}
