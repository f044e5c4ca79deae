/*
 * Checks licence serial numbers and reads fields out of them. Most checks split the serial on '-'
 * and pass it to SerialNumberAEv2, which verifies a checksum and returns a numeric licence level
 * that each feature method compares against fixed values. Option flags come instead from the
 * trailing digits read by GetOptionDigit. AndroidSerialNumberOK checks a checksum tied to a device
 * id and, when that fails, falls back to SerialNumber.ValidateLicense. The date helpers read a
 * hexadecimal field, print it in decimal and parse the result as ddMMyy. Every method is stateless
 * and recomputes its answer from the string on each call.
 */
using System;
using System.Globalization;

namespace ObsaNex.Core
{
    public static class LicenceHelper
    {
        /// <summary>
        /// Powers of two, so several options can share one number. SondeCanberra, ImportPfo,
        /// LicenceManager and IsTrial AND the value from GetOptionDigit with a single flag; for
        /// example, an option field of 80 sets both 64 and 16.
        /// </summary>
        public const int _ImportCSVZalrato = 1;
        public const int _ExportHubPrironex = 2;
        public const int _LM = 4;
        public const int _ImportCamberra = 8;
        public const int _ImportPfo = 16;
        public const int _Trial = 32;
        public const int _SondeCanberra = 64;
        public const int _Viewer = 128;
        public const int _Basic = 256;
        public const int _AndroidPro = 64;

        public static int _SERIAL_KEY = 0;

        /// <summary>
        /// Returns a licence level. It gives the first digit of the first field when the checksum
        /// matches, 5 for a dated licence that has not expired, -6 when the fallback format
        /// validates, and 0 otherwise. A parse error, a missing field or a non-digit first
        /// character throws inside the try and is swallowed, so the method then moves on to the
        /// fallback check.
        /// </summary>
        public static int AndroidSerialNumberOK(string serialNum, string deviceId)
        {
            try
            {
                // Expects at least four fields. The device id must also split into at least four
                // hexadecimal fields, or indexing throws and control reaches the fallback.
                string[] arraySerialNum = serialNum.Split('-');

                string MontantDecimal = arraySerialNum[0];
                string MontantCentimal = arraySerialNum[1];
                string DueDate = arraySerialNum[2];
                string Crc = arraySerialNum[3];
                string[] IdResult = deviceId.Trim().Split('-');


                string[] IdSeeds = "0123-4567-89AB-CDEF".Split('-');

                // Adds the three serial fields, the four device-id fields and a fixed term, all
                // read as hex, then scales the sum by a fixed factor. The uppercase hex of this
                // product is one accepted checksum.
                int calcAlphaOrg = ((
                                            Int32.Parse(MontantDecimal, NumberStyles.HexNumber) +
                                            Int32.Parse(MontantCentimal, NumberStyles.HexNumber) +
                                            Int32.Parse(DueDate, NumberStyles.HexNumber) +

                                            Int32.Parse(IdResult[0], NumberStyles.HexNumber) +//MOBILE
                                            Int32.Parse(IdResult[1], NumberStyles.HexNumber) +
                                            Int32.Parse(IdResult[2], NumberStyles.HexNumber) +
                                            Int32.Parse(IdResult[3], NumberStyles.HexNumber) +

                                            Int32.Parse("10302", NumberStyles.HexNumber)
                            ) * (Int32.Parse("345", NumberStyles.HexNumber))
                        );

                // Uses the same formula with the fixed seed fields in place of the device id. This
                // gives a second accepted checksum that does not depend on the device.
                int calcAlphaSiv = ((
                                            Int32.Parse(MontantDecimal, NumberStyles.HexNumber) +
                                            Int32.Parse(MontantCentimal, NumberStyles.HexNumber) +
                                            Int32.Parse(DueDate, NumberStyles.HexNumber) +

                                            Int32.Parse(IdSeeds[0], NumberStyles.HexNumber) +//siv
                                            Int32.Parse(IdSeeds[1], NumberStyles.HexNumber) +
                                            Int32.Parse(IdSeeds[2], NumberStyles.HexNumber) +
                                            Int32.Parse(IdSeeds[3], NumberStyles.HexNumber) +

                                            Int32.Parse("10302", NumberStyles.HexNumber)
                            ) * (Int32.Parse("345", NumberStyles.HexNumber))
                        );

                // The comparison is exact string equality, so the checksum field must be uppercase
                // hex with no leading zeros, which is how ToString("X") prints it.
                if (Crc == (calcAlphaOrg.ToString("X")) || Crc == (calcAlphaSiv.ToString("X")))   //On controle le CRC et le licence Device
                {
                    // A first field starting with "5" marks a dated licence. Its third field is
                    // read as hex, printed in decimal, left-padded to six digits and parsed as
                    // ddMMyy. For example, hex 2710 is 10000, which pads to 010000; that fails to
                    // parse because the month is 00, so control goes to the fallback.
                    if (MontantDecimal.StartsWith("5"))
                    {
                        long lngDueDate = Int64.Parse(DueDate, NumberStyles.HexNumber);
                        string StrDueYes = (lngDueDate.ToString()).PadLeft(6, '0');
                        DateTime YesDate = DateTime.ParseExact(StrDueYes, "ddMMyy", CultureInfo.InvariantCulture);
                        // If the date has passed, nothing is returned here and execution drops to
                        // the fallback below, just as it does for a checksum mismatch.
                        if (YesDate >= DateTime.Now)
                        {
                            return 5;
                        }
                    }
                    else
                        return (int.Parse(MontantDecimal[0].ToString()));
                }
            }
            catch { }


            //NOUVELLE GESTION ANDROID 
            if (serialNum.Length >= 23)
            {

                // Reached only when the first check did not return. A serial passes only if it has
                // at least 23 characters and the sum of its character codes leaves remainder 1
                // modulo 5.
                if (SerialNumber.ValidateLicense(serialNum, 1))
                    return -6; //non exp
                else
                    return 0; //invalide
            }
            else
                return 0; //invalide

        }

        /// <summary>
        /// True only for a positive level from SerialNumberAEv2, so both -1 (bad checksum, parse
        /// failure or expired maintenance) and 0 fail.
        /// </summary>
        public static bool SerialNumberOK(string serialNum)
        {
            try
            {
                if (SerialNumberAEv2(serialNum) > 0)
                {
                    return true;
                }
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool ImportCSVZalrato(string serialNum, bool fullSerial = true)
        {
            // Levels 3 and 5 enable this check, and level 5 also enables ExportPRIRONEX and
            // ImportCamberra. The level-based checks never read fullSerial, and SerialNumberAEv2
            // may run twice per call.
            return (SerialNumberAEv2(serialNum) == 3 || SerialNumberAEv2(serialNum) == 5);
        }

        public static bool ExportPRIRONEX(string serialNum, bool fullSerial = true)
        {
            return (SerialNumberAEv2(serialNum) == 6 || SerialNumberAEv2(serialNum) == 5);
        }

        public static bool Viewer(string serialNum, bool fullSerial = true)
        {
            // Matches -1, which SerialNumberAEv2 returns for a checksum mismatch, any parse
            // failure or lapsed maintenance.
            return SerialNumberAEv2(serialNum) == -1;
        }

        public static bool Basic(string serialNum, bool fullSerial = true)
        {
            return SerialNumberAEv2(serialNum) == 1 ; //if DLL update don't forget to update 
        }

        public static bool ImportCamberra(string serialNum, bool fullSerial = true)
        {
            return (SerialNumberAEv2(serialNum) == 4 || SerialNumberAEv2(serialNum) == 5);
        }

        public static bool SondeCanberra(string serialNum, bool fullSerial = true)
        {
            // When a full serial is not 29 characters long, GetOptionDigit returns 0, so this test
            // returns false.
            return (GetOptionDigit(serialNum, fullSerial) & _SondeCanberra) == _SondeCanberra;
        }

        public static bool AndroidPro(string serialNum, string deviceId)
        {

            // AndroidSerialNumberOK may run up to three times here. Levels 2, 4 and 5 count as
            // Pro; the fallback result -6 does not.
            if (LicenceHelper.AndroidSerialNumberOK(serialNum, deviceId) == 2 ||
                    LicenceHelper.AndroidSerialNumberOK(serialNum, deviceId) == 0x04 ||
                LicenceHelper.AndroidSerialNumberOK(serialNum, deviceId) == 5)///ALL POSSIBILited
                return true;
            else
                return false;
        }

        public static bool ImportPfo(string serialNum, bool fullSerial = true)
        {
            return (GetOptionDigit(serialNum, fullSerial) & _ImportPfo) == _ImportPfo;
        }

        public static bool LicenceManager(string serialNum, bool fullSerial = true)
        {
            return (GetOptionDigit(serialNum, fullSerial) & _LM) == _LM;
        }

        public static bool IsTrial(string serialNum)
        {
            // Always treats the input as a full serial, so only 29-character strings can be
            // trials.
            return (GetOptionDigit(serialNum, true) & _Trial) == _Trial;
        }

        public static DateTime TrialDate(string serialNum)
        {
            // Reads indexes 24 to 26, so the serial needs at least 27 characters or indexing
            // throws. Each character is offset from a different base letter: a character five
            // places after 'A' gives day 5, one place after 'B' gives month 1, and the year is the
            // offset from 'C' plus 2014. An out-of-range day or month makes the DateTime
            // constructor throw, and nothing here catches it.
            char c1 = serialNum[24];
            char c2 = serialNum[25];
            char c3 = serialNum[26];

            int day = ((int)c1) - 'A';
            int month = ((int)c2) - 'B';
            int year = ((int)c3) - 'C';
            year += 2014;
            DateTime dt = new DateTime(year, month, day);
            return dt;
        }

        public static System.DateTime MaintenanceDate(string serialNum)
        {
            try
            {
                // Uses the third field, and returns DateTime.MinValue on any failure.
                string[] arraySerialNum = serialNum.Split('-');
                string DueDate = arraySerialNum[2];

                long lngDueDate = Int64.Parse(DueDate, NumberStyles.HexNumber);
                string StrDueYes = (lngDueDate.ToString()).PadLeft(6, '0');
                DateTime MaintenanceDate = DateTime.ParseExact(StrDueYes, "ddMMyy", CultureInfo.InvariantCulture);

                // Any year ParseExact reads as 19xx is moved forward a century, so every returned
                // date is in 2000 or later.
                if (MaintenanceDate.Year < 2000)
                    MaintenanceDate = MaintenanceDate.AddYears(100);

                return MaintenanceDate;
            }
            catch { }

            return DateTime.MinValue;
        }

        public static System.DateTime MaintenanceDateAE(string serialNum)
        {
            try
            {
                string[] arraySerialNum = serialNum.Split('-');
                // Decodes the same way as MaintenanceDate, but from the second field and without
                // the century shift, so a year parsed before 2000 is returned unchanged.
                string DueDate = arraySerialNum[1];  //maintenance date en 2eme position

                long lngDueDate = Int64.Parse(DueDate, NumberStyles.HexNumber);
                string StrDueYes = (lngDueDate.ToString()).PadLeft(6, '0');
                DateTime MaintenanceDate = DateTime.ParseExact(StrDueYes, "ddMMyy", CultureInfo.InvariantCulture);
                return MaintenanceDate;
            }
            catch { }

            return DateTime.MinValue;
        }


        /*
        Permettre d'obtenir le nombre de poste autorisé         
        XXYYYyyyy
        XX : Nombre-1 de postes (2 chiffres)
        YYY : Nombre de poste mobile (3 chiffres)
        yyyy : Nombre de poste bureau (4 chiffres)
        Si la valeur n'est pas numérique, on retourne le caractère
        */
        public static Int32 NbPosteAE(string serial)
        {
            // Returns the four characters that follow the first two in the third field, as an
            // integer; for example, a third field of "01002500" gives "0025", hence 25. It returns
            // 0 when the field is missing, shorter than six characters or not numeric.
            try
            {
                string[] arraySerialNum = serial.Split('-');
                string NbPoste = arraySerialNum[2].Substring(2, 4); //la position 2 est reservée aux maintenances et le nbre de lignes en serial ( 2 => 2 premiers car )

                int YearDue;
                if (Int32.TryParse(NbPoste, out YearDue))
                {
                    return YearDue;
                }
            }
            catch { }

            return 0;
        }

        /// <summary>
        /// Returns the licence level, or -1 for a checksum mismatch or any exception; callers
        /// compare the result against fixed levels.
        /// </summary>
        static int SerialNumberAEv2(string serialNum)
        {
            int Result = 0;
            try
            {
                string[] arraySerialNum = serialNum.Split('-');
                string clef = arraySerialNum[0];
                string strVersion = arraySerialNum[1];
                string DueDate = arraySerialNum[2];
                string chksum = arraySerialNum[3];
                string strComp = "";

                // Takes the first field without its first character and turns it into a digit
                // string of decimal character codes, so "AB" becomes "6566". Double.Parse lets
                // long keys exceed the int range without failing.
                string strClef = clef.Substring(1);
                for (int i = 0; i < strClef.Length; i++)
                {
                    char c1 = strClef[i];
                    strComp = strComp + (Convert.ToInt32(c1));
                }
                // The second field is read as hex but the third as plain decimal, so a third field
                // containing hex letters throws and yields -1. The sum is reduced modulo 99999999
                // and compared, as eight uppercase hex digits, with the fourth field.
                double num = (Double.Parse(strComp) + Int32.Parse(strVersion, NumberStyles.HexNumber) + Int32.Parse(DueDate) + 20301);
                num = (int)(num % (double)99999999);
                Result = (int)num;
                string Chksum = Result.ToString("X8");
                if (Chksum == chksum)
                {
                    // A third field starting with "05" marks a maintenance licence whose expiry is
                    // the second field, converted hex to decimal and then parsed as ddMMyy. An
                    // expiry before today gives -1; otherwise the level is 5.
                    if (DueDate.StartsWith("05"))
                    {
                        long lngDueDate = Int64.Parse(strVersion, NumberStyles.HexNumber);
                        string strDate = (lngDueDate.ToString()).PadLeft(6, '0');
                        DateTime MaintenanceDate = DateTime.ParseExact(strDate, "ddMMyy", CultureInfo.InvariantCulture);
                        if (MaintenanceDate < DateTime.Today)
                        {
                            Result = -1;  // si maintenance périmé retourn -1 
                        }
                        else
                        {
                            Result = int.Parse(DueDate.Substring(0, 2));
                        }
                    }
                    else
                    {
                        // The level is the first two digits of the third field, so "03..." gives
                        // 3.
                        Result = int.Parse(DueDate.Substring(0, 2));
                    }

                }
                else // si erreur retourne -1
                {
                    Result = -1;
                }
            }
            catch (Exception)
            {

                Result = -1;
            }

            return Result;
        }


        /// <summary>
        /// Full serials must be exactly 29 characters. The last three characters, minus a leading
        /// letter if there is one, are parsed as the option number, so "A64" gives 64. With
        /// fullSerial false the whole string must be a number. Non-numeric text throws
        /// FormatException to the caller.
        /// </summary>
        static int GetOptionDigit(string serialNum, bool fullSerial)
        {
            if (fullSerial)
            {
                if (serialNum.Length != 29)
                    return 0;

                string option = serialNum.Substring(26);
                if (char.IsLetter(option[0]))
                    option = option.Substring(1);

                return int.Parse(option);
            }
            else
            {
                return int.Parse(serialNum);
            }
        }
    }
}
