using System;
using System.Windows;

namespace CytaLin
{
    /// <summary>
    /// Holds no fields, so callers such as the collection settings window can create a new instance
    /// for every generated column.
    /// </summary>
    public class CommonCode
    {
        /// <summary>
        /// Returns the header for one field name. tableName matters only for
        /// NUMBER_OF_SPECIMENS_LOANED; every other case ignores it. Because the switch compares
        /// exact strings, "email" or "Email" does not match the EMAIL case and falls to the
        /// default.
        /// </summary>
        public string DisplayNameFromFieldName(string i_FieldName, string tableName)
        {
            // Every branch of the switch, the default included, assigns a value, so the empty
            // initial value is never what the method returns.
            string strDisplayName = "";
            switch (i_FieldName)
            {
                // COLLECTION gets a header here, but ColumnVisibilityFieldName hides it in every
                // table, so the header shows only where a caller skips the visibility check.
                case "COLLECTION":
                    strDisplayName = "Collection";
                    break;
                case "COLLECTION_ID":
                    strDisplayName = "Collection Id";
                    break;
                case "DESCRIPTION":
                    strDisplayName = "Description";
                    break;
                case "COMMENTS":
                    strDisplayName = "Comments";
                    break;
                case "DATE_OF_EXECUTION":
                    strDisplayName = "Date of Execution";
                    break;
                case "EXCHANGE_AND_GIFT_ID":
                    strDisplayName = "Exchange and Gift id";
                    break;
                // HERBARIUM_ID is shown as "Institution Id" but is also in the always-hidden list,
                // as are EXCHANGE_AND_GIFT_ID, LINE_TEXT and the loan heading and species ids
                // below.
                case "HERBARIUM_ID":
                    strDisplayName = "Institution Id";
                    break;
                case "IN_AND_OUT":
                    strDisplayName = "In and Out";
                    break;
                case "LINE_TEXT":
                    strDisplayName = "Line Text";
                    break;
                case "NUMBER_OF_SPECIMENS":
                    strDisplayName = "Number of Specimens";
                    break;
                case "TEXT_OF_EXCH_PAPER":
                    strDisplayName = "Comment, Gift/Exchange form";
                    break;
                case "TYPE_OF_EXCHANGE":
                    strDisplayName = "Type of Exchange";
                    break;
                case "ADDRESS":
                    strDisplayName = "Address";
                    break;
                case "COUNTRY":
                    strDisplayName = "Country";
                    break;
                // CURATOR_FIRST_NAME and SENDING_CURATOR_FIRST_NAME map to the same header, as do
                // the two matching LAST_NAME names, so a grid holding both columns would show two
                // identical headers.
                case "CURATOR_FIRST_NAME":
                    strDisplayName = "Sending Curator, First Name";
                    break;
                case "CURATOR_LAST_NAME":
                    strDisplayName = "Sending Curator, Last Name";
                    break;
                case "RECEIVING_CURATOR_LAST_NAME":
                    strDisplayName = "Receiving Curator, Last Name";
                    break;
                case "RECEIVING_CURATOR_FIRST_NAME":
                    strDisplayName = "Receiving Curator, First Name";
                    break;
                case "SENDING_CURATOR_LAST_NAME":
                    strDisplayName = "Sending Curator, Last Name";
                    break;
                case "SENDING_CURATOR_FIRST_NAME":
                    strDisplayName = "Sending Curator, First Name";
                    break;
                case "FAX":
                    strDisplayName = "Fax";
                    break;
                // Field names containing HERBARIUM or HERB are shown with the word Institution:
                // HERBARIUM_ID, HERB, PART_OF_HERBARIUM and PART_OF_HERBARIUM_LOAN_TIME.
                case "HERB":
                    strDisplayName = "Institution";
                    break;
                case "MUSEUM_ID":
                    strDisplayName = "Museum Id";
                    break;
                case "NAME_OF_INSTITUTION":
                    strDisplayName = "Name of Institution";
                    break;
                case "PHONE":
                    strDisplayName = "Phone";
                    break;
                case "POST_NUMBER":
                    strDisplayName = "Post Number";
                    break;
                case "LOAN_ID":
                    strDisplayName = "Loan Id";
                    break;
                case "ATTENTION":
                    strDisplayName = "Attention";
                    break;
                case "COMMENT_LOAN_FORM":
                    strDisplayName = "Comment Loan Form";
                    break;
                case "DATE_OF_COMPLETE_RETURN":
                    strDisplayName = "Date of Complete Return";
                    break;
                case "DATE_OF_LOAN":
                    strDisplayName = "Date of Loan";
                    break;
                // LOAN_IN_HEAD and LOAN_OUT_HEAD both read "No", so the header alone does not tell
                // the two columns apart.
                case "LOAN_IN_HEAD":
                    strDisplayName = "No";
                    break;
                case "LOAN_IN_HEADING_ID":
                    strDisplayName = "Loan in Heading Id";
                    break;
                case "LOAN_NUMBER_OTHER_MUSEUM":
                    strDisplayName = "Loan Number Other Museum";
                    break;
                case "EPITHET":
                    strDisplayName = "Epithet";
                    break;
                case "TAXON_NAME_LOAN_TIME":
                    strDisplayName = "Taxon Name";
                    break;
                case "LOAN_IN_SPECIES_ID":
                    strDisplayName = "Loan in Species Id";
                    break;
                case "NO_OF_SPECIMENS_REMAINING":
                    strDisplayName = "No of Specimens Remaining";
                    break;
                case "NUMBER_OF_SPECIMENS_LOANED":
                    // Only this case reads tableName. ToUpper makes the comparison
                    // case-insensitive: "exchange_and_gift_species" also gives "Number of
                    // Specimens", while "" or any other table gives "Number of Specimens Loaned".
                    // A null tableName throws here.
                    if (tableName.ToUpper() == "EXCHANGE_AND_GIFT_SPECIES")
                    {
                        strDisplayName = "Number of Specimens";
                    }
                    else
                    {
                        strDisplayName = "Number of Specimens Loaned";
                    }
                    break;
                case "EMAIL":
                    strDisplayName = "E-mail";
                    break;
                case "COMMENT_HERBARIUM_STAFF":
                    strDisplayName = "Comment, Herbarium Staff";
                    break;
                case "LOAN_OUT_HEAD":
                    strDisplayName = "No";
                    break;
                case "LOAN_OUT_HEADING_ID":
                    strDisplayName = "Loan out Heading Id";
                    break;
                case "COMMENTS_FOR_LOAN_FORM":
                    strDisplayName = "Comments for Loan Form";
                    break;
                case "LOAN_OUT_SPECIES_ID":
                    strDisplayName = "Loan out Species Id";
                    break;
                case "NUMBER_OF_OBJECTS_INITIALLY":
                    strDisplayName = "Number of Objects Initially";
                    break;
                case "NUMBER_OF_OBJECTS_STILL_OUT":
                    strDisplayName = "Number of Objects Still Out";
                    break;
                case "PART_OF_HERBARIUM":
                    strDisplayName = "Part of Institution";
                    break;
                case "DATE_OF_RETURN":
                    strDisplayName = "Date of Return";
                    break;
                case "EPITHER_NAME_LOAN_TIME":
                    strDisplayName = "Epither Name Loan Time";
                    break;
                case "GENUS_NAME_LOAN_TIME":
                    strDisplayName = "Genus Name Loan Time";
                    break;
                case "LABEL_ID":
                    strDisplayName = "Label Id";
                    break;
                case "LOAN_OUT_SPECIMENS_ID":
                    strDisplayName = "Loan out Specimen’s Id";
                    break;
                case "PART_OF_HERBARIUM_LOAN_TIME":
                    strDisplayName = "Part of Institution Loan Time";
                    break;
                case "MUSEUM_NAME":
                    strDisplayName = "Museum Name";
                    break;
                case "TAXON_NAME_SPECIMENS":
                    strDisplayName = "Taxon Name Specimens";
                    break;

                // The specimen and species taxon names get separate headers, so both columns can
                // appear side by side and still be told apart.
                case "TAXON_NAME_SPECIES":
                    strDisplayName = "Taxon Name Species";
                    break;
                case "EXCHANGE_AND_GIFT_SPECIES_ID":
                    strDisplayName = "Exchange and Gift Species Id";
                    break;
                case "USER_SETTINGS_ID":
                    strDisplayName = "User Settings Id";
                    break;
                case "RESPONSIBLE_CURATOR":
                    strDisplayName = "Responsible Curator";
                    break;
                case "NO_OF_PACKAGES":
                    strDisplayName = "No of Packages";
                    break;
                case "RETURN_IN":
                    strDisplayName = "Return in";
                    break;
                case "USER_NAME":
                    strDisplayName = "User Name";
                    break;

                // The six footer fields map one to one to numbered headers, FOOTER_1 to "Footer 1"
                // and so on.
                case "FOOTER_1":
                    strDisplayName = "Footer 1";
                    break;
                case "FOOTER_2":
                    strDisplayName = "Footer 2";
                    break;
                case "FOOTER_3":
                    strDisplayName = "Footer 3";
                    break;
                case "FOOTER_4":
                    strDisplayName = "Footer 4";
                    break;
                case "FOOTER_5":
                    strDisplayName = "Footer 5";
                    break;
                case "FOOTER_6":
                    strDisplayName = "Footer 6";
                    break;
                case "REMINDER_DATE":
                    strDisplayName = "Reminder date";
                    break;
                case "SEND_EMAIL":
                    strDisplayName = "Send email";
                    break;
                // Any field name not listed above, including a listed name written in lower or
                // mixed case, is shown exactly as given.
                default:
                    strDisplayName = i_FieldName;
                    break;
            }
            return strDisplayName;
        }

        public Visibility ColumnVisibilityFieldName(string i_FieldName, string tableName)
        {
            // The && stops before tableName.ToUpper unless the field is NO_OF_SPECIMENS_REMAINING,
            // so a null tableName can only cause an error for that field. The remaining-count
            // column is hidden only in the exchange and gift species table and shown in all
            // others.
            if (i_FieldName == "NO_OF_SPECIMENS_REMAINING" && tableName.ToUpper() == "EXCHANGE_AND_GIFT_SPECIES")
            {
                return Visibility.Hidden;
            }
            else if (i_FieldName == "HERBARIUM_ID"
                || i_FieldName == "LOAN_OUT_HEADING_ID"
                || i_FieldName == "LOAN_OUT_SPECIMENS_ID"
                || i_FieldName == "LOAN_IN_HEADING_ID"
                || i_FieldName == "LOAN_IN_SPECIES_ID"
                || i_FieldName == "EXCHANGE_AND_GIFT_ID"
                || i_FieldName == "EXCHANGE_AND_GIFT_SPECIES_ID"
                || i_FieldName == "MUSEUM_NAME"
                || i_FieldName == "COLLECTION"
                || i_FieldName == "PART_OF_HERBARIUM_LOAN_TIME"
                || i_FieldName == "LOAN_OUT_SPECIES_ID"
                || i_FieldName == "PART_OF_HERBARIUM"
                || i_FieldName == "LINE_TEXT"
                )
            {
                // These thirteen names are hidden in every table, whatever tableName holds; eight
                // of them are id columns.
                return Visibility.Hidden;
            }
            return Visibility.Visible;
        }
    }
}
