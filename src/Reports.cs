using ElmeNo;
using System.Windows;

namespace CytaLin
{
    /// <summary>
    /// Has no members besides an empty constructor.
    /// </summary>
    public class Reports
    {
        public Reports()
        {
        }
    }
}
