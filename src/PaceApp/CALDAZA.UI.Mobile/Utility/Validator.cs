/*
 * Static input checks: email, SSN, login, passcode and character-set checks return a bool, while
 * password strength comes back either as a PasswordStrength rating or as a string of dash-prefixed
 * codes. Every method handles null before it reads the string, and each builds its Regex objects
 * anew on every call. The two password methods test the same four character classes, so a pattern
 * change in one should be mirrored in the other.
 */
using System;
using System.Text.RegularExpressions;

namespace CALDAZA.UI.Mobile.Utility
{
    public static class Validator
    {
        public static bool isValidEmail(string email)
        {
            if (email == null)
            {
                return false;
            }

            Regex r = new Regex("^\\w+([-+.']\\w+)*@\\w+([-.]\\w+)*\\.\\w+([-.]\\w+)*$");
            return r.IsMatch(email);
        }

        public static PasswordStrength isValidPassword(string password)
        {
            if (password == null)
            {
                return PasswordStrength.Empty;
            }

            Regex lowercase = new Regex("^(?=.*[a-z])");
            Regex uppercase = new Regex("^(?=.*[A-Z])");
            Regex digit = new Regex(@"^(?=.*\d)");
            Regex special = new Regex(@"[^a-zA-Z\s\d]");

            // Length and the four class checks each add one hit, and hitNumber is later mapped to
            // a rating.
            bool IsLengthValid = password.Length >= 8 ? true:false;
            bool isLCHit = lowercase.IsMatch(password);
            bool isUCHit = uppercase.IsMatch(password);
            bool isDigitHit = digit.IsMatch(password);
            bool isSpecialHit = special.IsMatch(password);
            int hitNumber = 0;

            // An empty string returns Empty and a string of 1–7 characters returns TooShort before
            // any hit counting, so every later path has length at least 8.
            if (password.Length == 0)
            {
                return PasswordStrength.Empty;
            }

            if (password.Length < 8)
            {
                return PasswordStrength.TooShort;
            }

            if (IsLengthValid)
                hitNumber++;
            if (isLCHit)
                hitNumber++;
            if (isUCHit)
                hitNumber++;
            if (isDigitHit)
                hitNumber++;
            if(isSpecialHit)
                hitNumber++;

            // All five hits give VeryStrong, so "Passw0rd!" lands here, while "Passw0rd" lacks a
            // special character and scores 4 (Strong).
            if (IsLengthValid & isLCHit & isUCHit & isDigitHit & isSpecialHit)
            {
                return PasswordStrength.VeryStrong;
            }
            else
            {
                // Length always contributes one hit here, so eight spaces score 1 and give
                // TooShort, and "abcdefgh" scores 2 and gives Weak.
                switch (hitNumber)
                {
                    case 1:
                        return PasswordStrength.TooShort;
                    case 2:
                        return PasswordStrength.Weak;
                    case 3:
                        return PasswordStrength.Medium;
                    case 4:
                        return PasswordStrength.Strong;
                    case 5:
                        return PasswordStrength.VeryStrong;
                    default:
                        return PasswordStrength.Empty;
                }
            }
        }

        /// <summary>
        /// Returns codes for empty (EM), shorter than 8 (TS), lowercase, uppercase, digit and
        /// special, in that order. For example, "abc1" gives "-TS-LC-NC" and "" gives "-EM-TS".
        /// </summary>
        public static String isValidPasswordCheck(string password)
        {
            if (password == null)
            {
                return String.Empty;
            }

            Regex lowercase = new Regex("^(?=.*[a-z])");
            Regex uppercase = new Regex("^(?=.*[A-Z])");
            Regex digit = new Regex(@"^(?=.*\d)");
            Regex special = new Regex(@"[^a-zA-Z\s\d]");

            bool isLCHit = lowercase.IsMatch(password);
            bool isUCHit = uppercase.IsMatch(password);
            bool isDigitHit = digit.IsMatch(password);
            bool isSpecialHit = special.IsMatch(password);
            String test = String.Empty;

            if (password.Length == 0)
            {
                test = test + "-EM";
            }

            if (password.Length < 8)
            {
                test = test + "-TS";
            }

            if (isLCHit)
                test = test + "-LC";
            if (isUCHit)
                test = test + "-UC";
            if (isDigitHit)
                test = test + "-NC";
            if (isSpecialHit)
                test = test + "-SC";

            return test;

        }

        /// <summary>
        /// Only null is rejected; any other string, including an empty one, passes.
        /// </summary>
        public static bool isValidLoginpassword(string loginpassword)
        {
            if (loginpassword == null)
            {
                return false;
            }
            return true;
        }

        public static bool isValidSSN(string SSN)
        {
            if (SSN == null)
            {
                return false;
            }
            // Looks for the digit pattern ddd-dd-dddd with IsMatch.
            Regex r2 = new Regex(@"\d{3}-\d{2}-\d{4}");
            return r2.IsMatch(SSN);
        }

        public static bool isValidPasscode(string passcode)
        {
            if (passcode == null)
            {
                return false;
            }
            return true;
        }

        public static bool isValidAlphaNumericUnder(string str)
        {
            if (str == null)
            {
                return false;
            }
            // Because of *, the empty string matches; otherwise only ASCII letters, digits, space
            // and underscore are allowed.
            Regex r = new Regex("^[a-zA-Z0-9 _]*$");
            return r.IsMatch(str);
        }

    }
}
