/*
 * Signs one PDF with a certificate the user picks from the current user's personal store, using
 * iTextSharp for the PDF side and .NET SignedCms with BouncyCastle for the CMS side. SignHashed
 * and SignDetached both reserve a placeholder, read the bytes the signature must cover, pass them
 * to SignMsg and write the padded result back. They differ in what they hand over: SignHashed
 * embeds a SHA-1 hash as the signed content, while SignDetached passes the raw bytes as detached
 * content. They also reserve different amounts of space. SignMsg signs, then calls GetTimestamp to
 * attach a time-stamp token over the signature value as an unsigned attribute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Security.Cryptography.Pkcs;
using Org.BouncyCastle.Cms;
using System.Security.Cryptography;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;

namespace AppFirmaCYLARIA
{
    public static class ServiceFirma2
    {
        /// <summary>
        /// Produces a CMS whose embedded content is the SHA-1 hash of the signed byte ranges. It
        /// returns with nothing written when the certificate picker gives no certificate.
        /// </summary>
        public static void SignHashed()
        {
            X509Certificate2 certificado = GetCertificate();
            if (certificado == null)
                return;
            
            // Only the signer's own certificate goes into the iText chain; the built chain further
            // down is used only to size the placeholder.
            var x509CertificateParser = new X509CertificateParser();
            //transform the certificate to a certificate that the iTextSharp library can read
            Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { x509CertificateParser.ReadCertificate(certificado.RawData) };


            string pdfRutaPlantilla = @"c:\tdocumentos\Prueba2.pdf";
            string pdfRutaSalida = @"c:\tdocumentos\Prueba2F.pdf";

            PdfReader pdfReader = new PdfReader(pdfRutaPlantilla);
            
            // '\0' keeps the input's PDF version, and true appends the signature as an incremental
            // update after the original bytes. The output file is opened with FileMode.Create, so
            // an existing file of that name is overwritten.
            PdfStamper pdfStamper = PdfStamper.CreateSignature(pdfReader, new FileStream(pdfRutaSalida, FileMode.Create, FileAccess.Write), '\0', null, true);
            PdfSignatureAppearance pdfSignatureAppearance = pdfStamper.SignatureAppearance;
            // Places a visible signature box from (100,100) to (300,200) in PDF units on page 1;
            // the null field name lets iText create a new signature field.
            pdfSignatureAppearance.SetVisibleSignature(new iTextSharp.text.Rectangle(100, 100, 300, 200), 1, null);

            pdfSignatureAppearance.SignDate = DateTime.Now;
            // No private key is passed, so iText does not sign by itself. It uses the chain for
            // the appearance, and the signature bytes arrive later through Close.
            pdfSignatureAppearance.SetCrypto(null, chain, null, null);
            pdfSignatureAppearance.Reason = "I like to sign";
            pdfSignatureAppearance.Location = "Universe";
            pdfSignatureAppearance.Acro6Layers = true;
            pdfSignatureAppearance.Render = PdfSignatureAppearance.SignatureRender.Description;

            // This filter and subfilter tell readers that Contents holds a PKCS#7 object whose
            // signed data is the SHA-1 digest of the byte ranges.
            PdfSignature dic = new PdfSignature(PdfName.ADOBE_PPKMS, PdfName.ADBE_PKCS7_SHA1)
            {
                Date = new PdfDate(pdfSignatureAppearance.SignDate),
                Name = PdfPKCS7.GetSubjectFields(chain[0]).GetField("CN"), 
            };
            if (pdfSignatureAppearance.Reason != null)
                dic.Reason = pdfSignatureAppearance.Reason;
            if (pdfSignatureAppearance.Location != null)
                dic.Location = pdfSignatureAppearance.Location;
            pdfSignatureAppearance.CryptoDictionary = dic;

            X509Chain scChainSC = X509Chain.Create();
            scChainSC.Build(certificado);
            int estimatedSize = 8000; //aporx 4000 bytes for CMS object without certificates and 4000 for the timestamp token
            // Adds each chain certificate's DER length. For example, an end certificate of 1300
            // bytes and a root of 900 bytes give 8000 + 2200 = 10200 bytes.
            foreach (X509ChainElement element in scChainSC.ChainElements)
            {
                estimatedSize += element.Certificate.RawData.Length; //full chain certificates can't be bigger
            }

            Hashtable exc = new Hashtable();
            // The placeholder is written as hex between angle brackets, so it needs two characters
            // per byte plus two; 10200 bytes need 20402 characters.
            exc[PdfName.CONTENTS] = estimatedSize * 2 + 2;
            // PreClose writes the document with that gap and fixes the byte ranges, so RangeStream
            // yields every byte except the placeholder. The signature dictionary must be complete
            // before this call.
            pdfSignatureAppearance.PreClose(exc);

            HashAlgorithm sha = new SHA1CryptoServiceProvider();
            Stream s = pdfSignatureAppearance.RangeStream;

            int read = 0;
            byte[] bufferBlock = new byte[8192];
            while ((read = s.Read(bufferBlock, 0, 8192)) > 0)
            {
                // Hashes the ranges block by block, so the whole document never sits in memory;
                // the final empty block completes the digest.
                sha.TransformBlock(bufferBlock, 0, read, bufferBlock, 0);
            }
            sha.TransformFinalBlock(bufferBlock, 0, 0);

            // false asks SignMsg for an attached CMS, so the 20-byte hash itself becomes the
            // signed content.
            var msg = SignMsg(sha.Hash, certificado, false);

            // The CMS is copied into a zero-filled buffer of the reserved size, so the hex value
            // matches the space PreClose set aside. A CMS longer than estimatedSize makes
            // Array.Copy throw.
            byte[] paddedSig = new byte[estimatedSize];
            
            PdfDictionary dic2 = new PdfDictionary();

            System.Array.Copy(msg, 0, paddedSig, 0, msg.Length);
            dic2.Put(PdfName.CONTENTS, new PdfString(paddedSig).SetHexWriting(true));

            // Close puts dic2's Contents into the placeholder and finishes writing the output
            // file.
            pdfSignatureAppearance.Close(dic2);
        }
        /// <summary>
        /// Follows the same steps as SignHashed but builds a detached CMS over the raw signed
        /// bytes. It uses a fixed 10000-byte reservation (20002 hex characters) and writes a
        /// separate output file.
        /// </summary>
        public static void SignDetached()
        {
            X509Certificate2 certificado = GetCertificate();
            if (certificado == null)
                return;

            var x509CertificateParser = new X509CertificateParser();
            //transform the certificate to a certificate that the iTextSharp library can read
            Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { x509CertificateParser.ReadCertificate(certificado.RawData) };


            string pdfRutaPlantilla = @"c:\tdocumentos\Prueba2.pdf";
            string pdfRutaSalida = @"c:\tdocumentos\Prueba2F_.pdf";

            PdfReader pdfReader = new PdfReader(pdfRutaPlantilla);

            PdfStamper pdfStamper = PdfStamper.CreateSignature(pdfReader, new FileStream(pdfRutaSalida, FileMode.Create, FileAccess.Write), '\0', null, true);
            PdfSignatureAppearance pdfSignatureAppearance = pdfStamper.SignatureAppearance;
            //Aqui asigno la posicion y tamaño de la imagen de la firma

            pdfSignatureAppearance.SetVisibleSignature(new iTextSharp.text.Rectangle(100, 100, 300, 200), 1, null);

            pdfSignatureAppearance.SignDate = DateTime.Now;
            pdfSignatureAppearance.SetCrypto(null, chain, null, null);
            pdfSignatureAppearance.Reason = "I like to sign";
            pdfSignatureAppearance.Location = "Universe";
            pdfSignatureAppearance.Acro6Layers = true;
            pdfSignatureAppearance.Render = PdfSignatureAppearance.SignatureRender.Description;

            // With ppklite and pkcs7.detached, the CMS carries no content, and verifiers hash the
            // byte ranges themselves.
            PdfSignature dic = new PdfSignature(PdfName.ADOBE_PPKLITE, PdfName.ADBE_PKCS7_DETACHED)
            {
                Date = new PdfDate(pdfSignatureAppearance.SignDate),
                Name = PdfPKCS7.GetSubjectFields(chain[0]).GetField("CN"), 
            };
            if (pdfSignatureAppearance.Reason != null)
                dic.Reason = pdfSignatureAppearance.Reason;
            if (pdfSignatureAppearance.Location != null)
                dic.Location = pdfSignatureAppearance.Location;
            pdfSignatureAppearance.CryptoDictionary = dic;

            int estimatedSize = 10000;

            Hashtable exc = new Hashtable();
            exc[PdfName.CONTENTS] = estimatedSize * 2 + 2;
            pdfSignatureAppearance.PreClose(exc);

            Stream s = pdfSignatureAppearance.RangeStream;
            // Unlike SignHashed, the ranges are copied whole into memory because SignedCms takes
            // the bytes as its content, so memory use grows with the PDF size.
            MemoryStream ms = new MemoryStream();

            int read = 0;
            byte[] bufferBlock = new byte[8192];
            while ((read = s.Read(bufferBlock, 0, 8192)) > 0)
            {
                ms.Write(bufferBlock, 0, read);
            }

            // true leaves the content out of the encoding, so only the signature over these bytes
            // is placed in the PDF.
            var msg = SignMsg(ms.ToArray(), certificado, true);
            
            byte[] paddedSig = new byte[estimatedSize];
           
            PdfDictionary dic2 = new PdfDictionary();

            System.Array.Copy(msg, 0, paddedSig, 0, msg.Length);
            dic2.Put(PdfName.CONTENTS, new PdfString(paddedSig).SetHexWriting(true));

            pdfSignatureAppearance.Close(dic2);
        }
        /// <summary>
        /// Signs msg with signerCert through SignedCms, including only the end certificate, then
        /// reopens the encoding with BouncyCastle. It adds a time stamp over the first signer's
        /// signature value and re-encodes the result. With detached set to true, the encoding omits
        /// msg.
        /// </summary>
        public static byte[] SignMsg(byte[] msg, X509Certificate2 signerCert, bool detached)
        {
            System.Security.Cryptography.Pkcs.ContentInfo contentInfo = new System.Security.Cryptography.Pkcs.ContentInfo(msg);
            SignedCms signedCms = new SignedCms(contentInfo, detached);
            CmsSigner cmsSigner = new CmsSigner(signerCert); 
            cmsSigner.IncludeOption = X509IncludeOption.EndCertOnly;
        
            // With silent set to false, Windows may show its key-access or PIN prompt if the
            // private key requires one.
            signedCms.ComputeSignature(cmsSigner,false);
           
            var signed = signedCms.Encode();

            CmsSignedData signedData = new CmsSignedData(signed);
            SignerInformationStore signers = signedData.GetSignerInfos();
            byte[] xsignature = null;
            SignerInformation signer = null;
            // Only the first signer is taken; SignedCms was given a single signer, so that one is
            // the signature just computed.
            foreach (SignerInformation signer1 in signers.GetSigners())
            {
                signer = signer1;
                break;
            }
            xsignature = signer.GetSignature();

            // agregar timestamp 
            var timestamp = GetTimestamp(xsignature);
            AttributeTable atributes = new AttributeTable(timestamp);
            // The token goes into unsigned attributes, so adding it after signing leaves the
            // signature value it covers unchanged.
            signer = SignerInformation.ReplaceUnsignedAttributes(signer, atributes);
            IList el = new System.Collections.ArrayList();
            el.Add(signer);
            // Rebuilds the signed data with the updated signer as its only signer; the content and
            // certificates stay as they were encoded.
            signedData = CmsSignedData.ReplaceSigners(signedData, new SignerInformationStore((ICollection)el));
            signed = signedData.GetEncoded();

            return signed;
        }
        /// <summary>
        /// Requests a time-stamp token over the SHA-1 hash of signature and wraps it as one
        /// unsigned attribute: a sequence of the attribute OID and a set holding the token. Network
        /// and server errors reach the caller unchanged.
        /// </summary>
        public static Asn1EncodableVector GetTimestamp(byte[] signature)
        {

            var sha = new SHA1CryptoServiceProvider();
            var hash = sha.ComputeHash(signature);
           
            // The client is built with no user name and no password.
            ITSAClient client = new TSAClientBouncyCastle("http://tsa.safelayer.com:8093", null, null);

            const string oidObjectIdentifier = "1.2.840.113549.1.9.16.2.14";
            Asn1EncodableVector unauthenticatedAttributes = new Asn1EncodableVector();

            try
            {
                // GetTimeStampToken returns the encoded token, which is parsed back into an ASN.1
                // sequence so it can be nested inside the attribute.
                Asn1InputStream asn1 = new Asn1InputStream(new MemoryStream(client.GetTimeStampToken(null, hash)));

                Asn1EncodableVector v = new Asn1EncodableVector();

                // An RFC 3161 time stamp is encapsulated using an
                //         		unsigned attribute with the ASN.1 structure SignedData.

                v.Add(new DerObjectIdentifier(oidObjectIdentifier));

                Asn1Sequence seq = (Asn1Sequence)asn1.ReadObject();
                v.Add(new DerSet(seq)); 
                
                unauthenticatedAttributes.Add(new DerSequence(v));
            }
            catch
            {
                throw;
            }
            return unauthenticatedAttributes;
        }
        /// <summary>
        /// Shows the Windows certificate picker over the current user's personal store with single
        /// selection. It returns the chosen certificate, or null when nothing is selected. The
        /// store is opened read-only and closed before returning.
        /// </summary>
        public static X509Certificate2 GetCertificate()
        {

            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);

            X509Certificate2Collection certificates = store.Certificates;
            X509Certificate2 certificate = null;

            X509Certificate2Collection selectedCertificates = X509Certificate2UI.SelectFromCollection(
                    certificates,
                    "Certificates",
                    "Select one to sign",
                    X509SelectionFlag.SingleSelection
                );
            if (selectedCertificates.Count > 0)
            {
                var enumerator = selectedCertificates.GetEnumerator();
                enumerator.MoveNext();
                certificate = enumerator.Current;
            }

            store.Close();

            return certificate;
        }
    }
}
