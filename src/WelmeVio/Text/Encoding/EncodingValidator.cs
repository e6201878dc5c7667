/*
 * Replaces the characters an encoding cannot represent, using by default a strict UTF-8 encoding
 * that throws instead of substituting. Each failed encode reports one bad character or surrogate
 * pair. That character is replaced everywhere in the string, and the encode is tried again.
 */
using System;
using System.Text;

namespace WelmeVio.Text.Encoding
{
    public class EncodingValidator
    {
         private System.Text.Encoding encoding;

         public EncodingValidator()
         {
             encoding = System.Text.Encoding.GetEncoding("utf-8",
                                            new EncoderExceptionFallback(),
                                            new DecoderExceptionFallback());
         }

         /// <summary>
         /// The supplied encoding must use an exception fallback; with a replacement fallback
         /// GetBytes never throws, and strings come back unchanged.
         /// </summary>
         public EncodingValidator(System.Text.Encoding encoding)
         {
             this.encoding = encoding;
         }

         public String ReplaceInvalidCharWithQuestionMark(string s)
         {
             return ReplaceInvalidChar(s, '?');
         }

         public String ReplaceInvalidChar(string s, char newChar)
         {
             string result = s;

             try
             {
                 byte[] bytes = encoding.GetBytes(s);
             }
             catch (EncoderFallbackException ex)
             {
                // When the failure is a surrogate pair, both chars together are replaced by a
                // single newChar.
                result = ex.IsUnknownSurrogate()
                    ? s.Replace(new string(new[] { ex.CharUnknownHigh, ex.CharUnknownLow }), newChar.ToString())
                    : s.Replace(ex.CharUnknown, newChar);
                // Each distinct invalid character adds one level of recursion.
                result = ReplaceInvalidChar(result, newChar); //recursively replace remaining characters
             }

          return result;
         }
    }
}
