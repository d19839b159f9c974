/*
 * Checks whether every digital signature in a PDF file verifies, opening the file with iTextSharp
 * and testing each signature field in turn.
 */
using System;
using System.Collections;
using System.Windows;
using iTextSharp.text.pdf;

namespace AppFirmaCYLARIA.ViewModel
{
    class ServiceVerifyPdf
    {
        public Boolean verifyPdf(String pdfPath)
        {
            return verifySignatures(pdfPath);
        }

        private Boolean verifySignatures(String pdfPath)
        {
            PdfReader reader = new PdfReader(pdfPath);
            AcroFields fields = reader.AcroFields;
            ArrayList names = fields.GetSignatureNames();
            // Starts false, so a PDF with no signature fields reports false.
            Boolean verify = false;

            foreach (String name in names)
            {
                
                verify = verifySignature(fields, name);

                // Stops at the first signature that fails, leaving false as the result.
                if (!verify)
                    break;
            }
            reader.Close();
            return verify;
        }

        private Boolean verifySignature(AcroFields fields, String name)
        {
            PdfPKCS7 pkcs7 = fields.VerifySignature(name);
            return pkcs7.Verify();
        }
    }
}
