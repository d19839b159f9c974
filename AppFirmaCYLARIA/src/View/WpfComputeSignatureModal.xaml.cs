/*
 * Builds a CMS (PKCS#7) SHA-256 signature over a byte array with the given certificate, inside a
 * WPF dialog. When the timestamp service is active, it also adds timestamp attributes to each
 * signer through BouncyCastle. The constructor only stores the inputs. Signing runs once the
 * window has rendered, and the caller reads the result from signedBytes.
 */
using LogUtil;
using System;
using System.Windows;
using System.Windows.Controls;


using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography;
using System.Timers;
using System.Collections;

using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Ocsp;
using System.Security.Principal;
using Org.BouncyCastle.Asn1.X509;

using System.Windows.Media.Effects;
using System.Resources;

namespace AppFirmaCYLARIA.View
{
    /// <summary>
    /// Lógica de interacción para WpfComputeSignatureModal.xaml
    /// </summary>
    public partial class WpfComputeSignatureModal : Window
    {
        /// <summary>
        /// These fields are read only by Window_ContentRendered, which passes them on to
        /// FirmarContenido_Modal.
        /// </summary>
        private byte[] msg;
        private X509Certificate2 signerCert;
        private bool detached;
        private ServiceTsa serviceTSA;
        private Log log;

        /// <summary>
        /// This holds the encoded CMS on success or a one-byte array on failure.
        /// </summary>
        public byte[] signedBytes;


        public WpfComputeSignatureModal(byte[] msg, X509Certificate2 signerCert, bool detached, ServiceTsa serviceTSA, Log log)
        {
            InitializeComponent();
            this.msg = msg;
            this.signerCert = signerCert;
            this.detached = detached;
            this.serviceTSA = serviceTSA;
            this.log = log;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The signing runs once the window has finished drawing, so the dialog is on screen
            // while the certificate key is used; the caller reads the bytes from signedBytes after the
            // dialog closes.
            signedBytes = FirmarContenido_Modal(msg, signerCert, detached, serviceTSA, log);
        }

        public byte[] FirmarContenido_Modal(byte[] msg, X509Certificate2 signerCert, bool detached, ServiceTsa serviceTSA, Log log)
        {
            byte[] result = null;
            // When detached is true, the encoded output carries the signature without msg itself,
            // so a verifier must supply the original bytes.
            ContentInfo contentInfo = new ContentInfo(msg);
            SignedCms signedCms = new SignedCms(contentInfo, detached);

            CmsSigner cmsSigner = new CmsSigner(signerCert);
            // Only the signer's own certificate is embedded, not its issuing chain.
            cmsSigner.IncludeOption = X509IncludeOption.EndCertOnly;
            cmsSigner.DigestAlgorithm = new Oid("sha256");

            try
            {
                // With silent set to false, Windows may show its own prompt, such as a PIN
                // request, while the private key is used.
                signedCms.ComputeSignature(cmsSigner, false); // doing the signatures!
                // The dialog closes as soon as the key has been used; encoding and timestamping
                // continue in this method afterwards.
                this.Close();
                result = signedCms.Encode();

                // codigo para agregar sellado de tiempo (TSA)
                if (serviceTSA.inActivo)
                {
                    // The .NET-encoded bytes are parsed again with BouncyCastle, because its types
                    // allow the unsigned attributes of a signer to be replaced.
                    CmsSignedData cmsSignedData = new CmsSignedData(result);
                    SignerInformationStore informationStore = cmsSignedData.GetSignerInfos();

                    ArrayList signerInformationList = new ArrayList();
                    foreach (SignerInformation signerInfo in informationStore.GetSigners())
                    {
                        // Each signer's own signature value, not the content, is sent to the
                        // timestamp service.
                        byte[] signature = signerInfo.GetSignature();

                        // obteniendo TSA
                        Org.BouncyCastle.Asn1.Cms.AttributeTable unsignedAtrributeTable =
                            new Org.BouncyCastle.Asn1.Cms.AttributeTable(serviceTSA.GetTimestamp(signature));

                        // atributo timestamp
                        signerInformationList.Add(
                            SignerInformation.ReplaceUnsignedAttributes(signerInfo, unsignedAtrributeTable));
                    }

                    SignerInformationStore someSignerInformation =
                        new SignerInformationStore(signerInformationList);

                    // This produces new signed data that holds the updated signer infos in place
                    // of the old ones. If the timestamp request throws, the catch replaces even
                    // the already-encoded signature with the failure marker.
                    CmsSignedData cmsFinal =
                        CmsSignedData.ReplaceSigners(cmsSignedData, someSignerInformation);

                    result = cmsFinal.GetEncoded();
                }
            }
            catch (Exception ex)
            {
                log.SetMensajeLog(ex.Message, false);
                // A one-byte array marks failure, so callers can tell it apart from null, which is
                // what signedBytes holds if signing never ran.
                result = new byte[1];
                this.Close();
            }

            return result;
        }
    }
}
