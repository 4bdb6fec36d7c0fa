using ElmeNo;
using System;
using System.Windows;

namespace CytaLin
{
    /// <summary>
    /// Fills the loan forms in Excel. Excel is automated late-bound, so no Office interop assembly
    /// is needed to build, but Excel must be installed where the export runs.
    /// </summary>
    public class Reports
    {
        public Reports()
        {
        }

        /// <summary>
        /// Opens Excel with a new workbook whose first sheet is the loan form of i_loan_type ("LO",
        /// "LI" or "GE") and leaves it visible for the user to print or save. i_species holds
        /// i_species_count rows of number, taxon name and comment; a row whose cells are null is
        /// written as empty cells. The specimen count is the last line of i_species_text. A failure
        /// is shown in a message box.
        /// </summary>
        public void ExportToExcelLoanOut(string i_museum_id, string i_date, string i_loan_number, string i_mail_address,
            string i_species_text, string i_attention, string i_comment, int i_species_count, string[,] i_species,
            string i_loan_type, string i_address, string i_responsible_curator, string i_no_of_packages,
            string i_return_in, string i_footer_1, string i_footer_2, string i_footer_3, string i_footer_4)
        {
            string title = "Loan form";
            string dateLabel = "Date of loan";
            string numberLabel = "Loan number";
            string attentionLabel = "Att.";
            switch (i_loan_type)
            {
                case "LO":
                    title = "Outgoing loan";
                    break;
                case "LI":
                    title = "Incoming loan";
                    dateLabel = "Date of complete return";
                    break;
                case "GE":
                    title = "Exchange/Gift";
                    dateLabel = "Date of execution";
                    numberLabel = "Type of exchange";
                    attentionLabel = "Curator";
                    break;
            }
            string[] speciesLines = i_species_text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            string specimenCount = speciesLines[speciesLines.Length - 1];

            try
            {
                Type excelType = Type.GetTypeFromProgID("Excel.Application");
                if (excelType == null)
                {
                    MessageBox.Show("Excel is not installed on this computer, so the loan form cannot be exported to Excel.");
                    return;
                }
                dynamic excel = Activator.CreateInstance(excelType);
                dynamic workbook = excel.Workbooks.Add();
                dynamic sheet = workbook.Worksheets[1];

                int row = 1;
                sheet.Cells[row, 1].Value2 = title + " (museum " + i_museum_id + ")";
                sheet.Cells[row, 1].Font.Bold = true;
                row += 2;
                sheet.Cells[row, 1].Value2 = "From:";
                sheet.Cells[row, 2].Value2 = i_address;
                row += 2;
                sheet.Cells[row, 1].Value2 = "To:";
                sheet.Cells[row, 2].Value2 = i_mail_address;
                row += 2;
                sheet.Cells[row, 1].Value2 = dateLabel + ":";
                sheet.Cells[row, 2].Value2 = i_date;
                row++;
                sheet.Cells[row, 1].Value2 = numberLabel + ":";
                sheet.Cells[row, 2].Value2 = i_loan_number;
                row++;
                sheet.Cells[row, 1].Value2 = attentionLabel + ":";
                sheet.Cells[row, 2].Value2 = i_attention;
                row++;
                sheet.Cells[row, 1].Value2 = "Comment:";
                sheet.Cells[row, 2].Value2 = i_comment;
                row += 2;

                sheet.Cells[row, 1].Value2 = "Number";
                sheet.Cells[row, 2].Value2 = "Taxon name";
                sheet.Cells[row, 3].Value2 = "Comment";
                sheet.Range[sheet.Cells[row, 1], sheet.Cells[row, 3]].Font.Bold = true;
                row++;
                if (i_species_count > 0)
                {
                    sheet.Range[sheet.Cells[row, 1], sheet.Cells[row + i_species_count - 1, 3]].Value2 = i_species;
                    row += i_species_count;
                }
                row++;
                sheet.Cells[row, 1].Value2 = specimenCount;
                row += 2;

                sheet.Cells[row, 1].Value2 = "Responsible curator:";
                sheet.Cells[row, 2].Value2 = i_responsible_curator;
                row++;
                sheet.Cells[row, 1].Value2 = "Number of packages:";
                sheet.Cells[row, 2].Value2 = i_no_of_packages;
                row++;
                sheet.Cells[row, 1].Value2 = "Return in:";
                sheet.Cells[row, 2].Value2 = i_return_in;
                row += 2;
                foreach (string footer in new[] { i_footer_1, i_footer_2, i_footer_3, i_footer_4 })
                {
                    sheet.Cells[row, 1].Value2 = footer;
                    row++;
                }

                sheet.Columns["A:C"].AutoFit();
                excel.Visible = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
