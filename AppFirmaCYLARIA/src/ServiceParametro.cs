/*
 * Turns the program's command-line arguments into signing parameters. By default the constructor
 * joins all arguments into cadenaParametros. parametrosCorrectos then decides whether that string
 * is an existing file, a mass-signing request marked by "hash", or '@'-separated fields whose
 * document list is split on "&#", and it checks that the listed files exist.
 * parseStringParamToDocumentoBE builds a DocumentoBE from one such string. It calls
 * Separar_archivo to read type, number, place, date and margin from '$'-separated parts of the PDF
 * file name, and validaParametrosDoc then checks that a date found this way is today's.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Reflection;

using LogUtil;
using AppFirmaCYLARIA;

namespace AppFirmaCYLARIA
{
    class ServiceParametro
    {
        public Log log = new Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());
        public bool firmaMasiva { get; set; }
        public string rutaDocumentosFirmaMasiva { get; set; }
        public string nombreArchivoJsonMasivo { get; set; }
        public string sepParam { get { return " "; } }
        // @nom_banner@tipo$firmarConSelloTiempo&#area&#telefono&#anexo&#url;d:/firma7_ruta_pdf/1200.pdf;c:/firma7_ruta_pdf/2344.pdf;e:/firma7_ruta_pdf/4566.pdf
        // @nom_banner@tipo$firmarConSelloTiempo&#area&#telefono&#anexo&#url$cargo;d:/firma7_ruta_pdf/1200.pdf;c:/firma7_ruta_pdf/2344.pdf;e:/firma7_ruta_pdf/4566.pdf
        public char carInicial { get { return '@'; } }// inicio de parametros // reemplaza __
        public string carDatos { get { return "&#"; } } // datos de parametros  // reemplaza -&**& , &*knon&
        public char carSeparador { get { return '$'; } } // reemplaza --
        public char carSlash { get { return '!'; } } // reemplaza ]
        /// <summary>
        /// Holds every argument after the executable, joined by single spaces. recuperarParametros
        /// fills it and parametrosCorrectos reads it, so it stays null when the program got no
        /// arguments.
        /// </summary>
        public string cadenaParametros { get; set; }

        /// <summary>
        /// Passing false skips reading the command line; cadenaParametros must then be assigned
        /// before parametrosCorrectos is called.
        /// </summary>
        public ServiceParametro(bool ejecutaRecuperarParametros = true)
        {
            if (ejecutaRecuperarParametros)
            {
                recuperarParametros();
            }
        }

        internal bool tieneParametros()
        {
            // Index 0 of GetCommandLineArgs is the program itself, so a length above 1 means at
            // least one real argument.
            if (System.Environment.GetCommandLineArgs().Length > 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Expects cadenaParametros to be set, since a null value makes Split throw. Returns true
        /// for an existing file path. Otherwise it also sets firmaMasiva and, for the "hash" form,
        /// the JSON file name and document folder.
        /// </summary>
        internal bool parametrosCorrectos()
        {
            bool correctos = false;

            string param = cadenaParametros;

            if (File.Exists(param))
            {
                correctos = true;
            }
            else
            {
                string[] listaParam = param.Split(carInicial); // carInicial == '@'

                // Any string containing "hash" with three or more '@' parts counts as mass
                // signing, with no file checks. Part 0 is the JSON file name and part 2 the
                // document folder; part 1 is not used.
                if (param.Contains("hash") && listaParam.Length > 2)// es firma masiva.
                {
                    correctos = true;
                    firmaMasiva = true;
                    nombreArchivoJsonMasivo = listaParam[0];
                    rutaDocumentosFirmaMasiva = listaParam[2];
                    return correctos;
                }

                if (listaParam.Length == 2)
                {
                    string datosDocumentos = listaParam[1];

                    Regex regex = new Regex(carDatos);
                    // carDatos has no regex metacharacters, so this splits on the literal "&#".
                    // For example, "F@c:\a.pdf&#c:\b.pdf" gives two paths and sets firmaMasiva to
                    // true.
                    string[] listaUbicaciones = regex.Split(datosDocumentos);
                    if (listaUbicaciones.Length == 1)
                    {
                        firmaMasiva = false;
                    }
                    else //solo si hay as de un archivo en la lista
                    {
                        firmaMasiva = true;
                    }

                    // The result is true only if every listed path exists; the loop stops at the
                    // first missing one.
                    for (int i = 0; i < listaUbicaciones.Length; i++)
                    {
                        if (File.Exists(listaUbicaciones[i]))
                        {
                            correctos = true;

                        }
                        else
                        {
                            correctos = false; break;
                        }
                    }
                }
                else if (listaParam.Length == 3)
                {
                    // With three '@' parts the document list is still part 1; part 2, the contact
                    // data, is not checked here.
                    string datosDocumentos = listaParam[1];
                    Regex regex = new Regex(carDatos);
                    string[] listaUbicaciones = regex.Split(datosDocumentos);

                    if (listaUbicaciones.Length == 1)
                    {
                        firmaMasiva = false;
                    }
                    else //solo si hay as de un archivo en la lista
                    {
                        firmaMasiva = true;
                    }

                    for (int i = 0; i < listaUbicaciones.Length; i++)
                    {
                        if (File.Exists(listaUbicaciones[i]))
                        {
                            correctos = true;

                        }
                        else
                        {
                            correctos = false; break;
                        }
                    }

                }
                else
                {
                    correctos = false;
                }

            }

            return correctos;
        }

        /// <summary>
        /// Builds a DocumentoBE from one '@'-separated string and returns null when there are more
        /// than three parts.
        /// </summary>
        internal DocumentoBE parseStringParamToDocumentoBE(string auxParam)
        {

            DocumentoBE dBean = new DocumentoBE();
            string[] listaAuxParam = auxParam.Split(carInicial);

            if (listaAuxParam.Length==1 || listaAuxParam.Length==2 ||listaAuxParam.Length==3)
            {
                if (listaAuxParam.Length == 2)
                {
                    string ruta_pdf = listaAuxParam[1].Trim();
                    if (System.IO.File.Exists(ruta_pdf))
                    {
                        // When the path exists, the bean from Separar_archivo replaces the empty
                        // one. The Tipo and other values read from part 0 below then overwrite its
                        // fields.
                        dBean = Separar_archivo(ruta_pdf);
                        dBean.Ruta_pdf = ruta_pdf;
                    }

                    int tamStringParam0 = listaAuxParam[0].Length;
                    if (tamStringParam0 == 1)
                    {
                        dBean.Tipo = listaAuxParam[0];
                    }
                    else if (tamStringParam0 > 1)
                    {
                        // A longer part 0 is split on '$'. Two pieces give Tipo and
                        // firmarConSelloTiempo, three also give Cargo, and any other count leaves
                        // those fields as they were.
                        string[] param0 = listaAuxParam[0].Split(carSeparador);
                        if (param0.Length == 2)
                        {
                            dBean.Tipo = param0[0];
                            dBean.firmarConSelloTiempo = param0[1];
                        }
                        if (param0.Length == 3)
                        {
                            dBean.Tipo = param0[0];
                            dBean.firmarConSelloTiempo = param0[1];
                            dBean.Cargo = param0[2];
                        }

                    }
                }
                else if (listaAuxParam.Length == 1)
                {
                    // A string without '@' is taken whole as Tipo, with no document path.
                    dBean.Tipo = listaAuxParam[0];
                }
                else if (listaAuxParam.Length == 3)
                {
                    string ruta_pdf = listaAuxParam[1].Trim();
                    if (System.IO.File.Exists(ruta_pdf))
                    {
                        dBean = Separar_archivo(ruta_pdf);
                        dBean.Ruta_pdf = ruta_pdf;
                    }

                    int tamStringParam0 = listaAuxParam[0].Length;
                    if (tamStringParam0 == 1)
                    {
                        dBean.Tipo = listaAuxParam[0];
                    }
                    else if (tamStringParam0 > 1)
                    {
                        string[] param0 = listaAuxParam[0].Split(carSeparador);
                        if (param0.Length == 2)
                        {
                            dBean.Tipo = param0[0];
                            dBean.firmarConSelloTiempo = param0[1];
                        }
                        if (param0.Length == 3)
                        {
                            dBean.Tipo = param0[0];
                            dBean.firmarConSelloTiempo = param0[1];
                            dBean.Cargo = param0[2];
                        }
                    }


                    Regex regex = new Regex(carDatos);
                    // Part 2 must split into at least four "&#" pieces, or the indexing throws.
                    // For example, "Ventas&#555&#12&#web" gives Area Ventas, Telefono 555, Anexo
                    // 12 and Url web.
                    string[] datos = regex.Split(listaAuxParam[2]);
                    dBean.Area = datos[0];
                    dBean.Telefono = datos[1];
                    dBean.Anexo = datos[2];
                    dBean.Url = datos[3];
                    log.SetMensajeLog("dBean.Area: " + datos[0], false);
                }
                else
                {
                    dBean = null;
                }
            }
            else
            {
                log.SetMensajeLog("El bean es nulo", false);
                dBean = null;
            }
            return dBean;
        }



        /// <summary>
        /// True only when param parses as the integer 0 or 1; a parse failure is logged as an error
        /// and gives false.
        /// </summary>
        private bool esUnParametroSelloTiempo(string param)
        {
            bool esUnParametroSelloTiempo = false;
            try
            {
                int aux = int.Parse(param);

                if (aux == 0 || aux == 1)
                    esUnParametroSelloTiempo = true;
                else
                    esUnParametroSelloTiempo = false;

            }
            catch (Exception)
            {
                log.SetMensajeLog("Error con el parametro de sello de tiempo =" + param, true);
                esUnParametroSelloTiempo = false;
            }
            return esUnParametroSelloTiempo;

        }

        /// <summary>
        /// Reads document data from the file name alone. It drops everything up to the last
        /// backslash, turns each carSlash into '/', and splits on '$'. A part count other than 2, 4
        /// or 8 sets inNumerar to "0" and Tipo to "DOC", and so does any exception.
        /// </summary>
        public DocumentoBE Separar_archivo(string nombre_archivo)
        {

            DocumentoBE objBean = new DocumentoBE();
            var ultimaPosicion = 0;

            try
            {
                char[] delimitador = { carSeparador };
                string[] mes = { "Enero", "Febrero", "Marzo", "Abril", "Mayo", "Junio", "Julio", "Agosto", "Septiembre", "Octubre", "Noviembre", "Diciembre" };
                #region "Se separa el nombre del archivo"
                // Without a backslash, LastIndexOf gives -1 and the whole string is kept; forward
                // slashes are not treated as separators.
                ultimaPosicion = nombre_archivo.LastIndexOf("\\");

                nombre_archivo = nombre_archivo.Substring(ultimaPosicion + 1);
                nombre_archivo = nombre_archivo.Replace(carSlash.ToString(), "/");
                string[] arr = nombre_archivo.Split(delimitador);

                if ((arr).Length == 2)
                {
                    objBean.inNumerar = "0";
                    objBean.Tipo = "DOC";
                    // Cargo is the last part up to its first dot, so "x$Jefe.pdf" gives Cargo
                    // "Jefe".
                    string[] partesCargo = arr[1].Split('.');
                    objBean.Cargo = partesCargo[0];
                }
                else if ((arr).Length == 4)
                {
                    objBean.inNumerar = "0";
                    objBean.Tipo = "DOC";
                    string[] partesCargo = arr[3].Split('.');
                    objBean.Cargo = partesCargo[0];
                }
                else if ((arr).Length == 8)
                {
                    // Eight parts are read as prefix, type, number, place, year, month, day and
                    // flag. For example, "x$OFICIO$123$Lima$Y$03$D$N40.pdf" gives Fecha "D de
                    // Marzo del Y", Fecha_corta "D/03/Y" and Lugar "Lima". A month that is not a
                    // number from 1 to 12 throws into the catch.
                    objBean.Fecha = arr[6] + " de " + mes[int.Parse(arr[5]) - 1] + " del " + arr[4];
                    objBean.Fecha_corta = arr[6] + "/" + arr[5] + "/" + arr[4];
                    objBean.Lugar = arr[3];
                    objBean.inNumerar = arr[7].Replace(".pdf", "");
                    //codigo para mover la posicion de vertical
                    objBean.margenSuperior = 0;
                    // Characters after the first one of the flag form the top margin: "N40" gives
                    // margenSuperior 40 and inNumerar "N". A one-character flag keeps the margin
                    // at 0, and a non-numeric rest throws into the catch.
                    if (objBean.inNumerar.Length > 1)
                    {

                        var dato = objBean.inNumerar.Length;
                        var auxiliar = objBean.inNumerar.Substring(1, dato - 1);
                        objBean.margenSuperior = int.Parse(auxiliar);
                    }
                    objBean.inNumerar = objBean.inNumerar[0].ToString();
                    //fin del codigo
                    if (objBean.inNumerar[0].Equals('R'))
                    {
                        // Flag 'R' leaves the type out of Numero, giving "N° 123"; any other flag
                        // gives "OFICIO N° 123".
                        objBean.Numero = "N° " + arr[2];
                    }
                    else
                    {
                        objBean.Numero = arr[1] + " N° " + arr[2];

                    }
                    objBean.TipoDocumento = arr[1];

                }
                else
                {
                    objBean.inNumerar = "0";
                    objBean.Tipo = "DOC";
                }


                #endregion

            }
            catch (Exception)
            {

                // The catch keeps the fields set before the failure and only forces the default
                // inNumerar and Tipo.
                objBean.inNumerar = "0";
                objBean.Tipo = "DOC";
            }
            return objBean;
        }

        /// <summary>
        /// Starts from "ERROR". When Numero, Lugar and Fecha are all present, as Separar_archivo
        /// sets them only for eight-part names, the result comes from the date check; otherwise it
        /// is "OK" without one.
        /// </summary>
        public MensajeBean validaParametrosDoc(DocumentoBE pDocBean)
        {
            //Se normalizan los parametros

            MensajeBean message = new MensajeBean();
            message.Codigo = "ERROR";

            if (!string.IsNullOrEmpty(pDocBean.Numero) && !string.IsNullOrEmpty(pDocBean.Lugar) && !string.IsNullOrEmpty(pDocBean.Fecha))
            {
                log.SetMensajeLog("Parametros correctos de Numerar y Firma pdf.", false);

                message = validaParametroFechaCorta(message, pDocBean.Fecha_corta);
            }
            else if (!string.IsNullOrEmpty(pDocBean.Numero) && !string.IsNullOrEmpty(pDocBean.Lugar) && !string.IsNullOrEmpty(pDocBean.Fecha) && !string.IsNullOrEmpty(pDocBean.Cargo))
            {
                log.SetMensajeLog("Parametros con cargo correctos de Numerar y Firma pdf.", false);
                message = validaParametroFechaCorta(message, pDocBean.Fecha_corta);
            }
            else
            {
                message.Codigo = "OK";
                log.SetMensajeLog("Parametros de Firma pdf.", false);
            }



            return message;
        }

        private MensajeBean validaParametroFechaCorta(MensajeBean message, string fechaCorta)
        {
            message.Codigo = "ERROR";
            // Today's parts carry leading zeros and are compared as exact strings. Fecha_corta
            // therefore needs a two-digit day and month and a four-digit year: "5/03/Y" fails
            // where "05/03/Y" matches.
            var anho = DateTime.Now.ToString("yyyy"); var mes = DateTime.Now.ToString("MM"); var dia = DateTime.Now.ToString("dd");
            string[] fecha = fechaCorta.Split('/');
            // Fewer than three '/' pieces make this indexing throw.
            string vanho = fecha[2], vmes = fecha[1], vdia = fecha[0];
            if (vanho.Equals(anho) & vmes.Equals(mes) & vdia.Equals(dia))
            {
                message.Codigo = "OK";
                log.SetMensajeLog("La fecha es correcta.", false);
            }
            else
            {
                message.Codigo = "Error en Fecha";
                message.Descripcion = "La Fecha NO coincide con el Sistema";
                log.SetMensajeLog("La Fecha NO coincide con el Sistema", true);
                log.SetMensajeLog("app ejecutada con fecha erronea.", true);
            }
            return message;
        }

        /// <summary>
        /// Appends each argument after index 0, with a space between arguments but none after the
        /// last. For example, app.exe F@c:\a.pdf x gives "F@c:\a.pdf x". A repeated call appends to
        /// the existing value instead of replacing it.
        /// </summary>
        internal void recuperarParametros()
        {
            //detectando parametros de entrada
            if (tieneParametros())
            {
                int index = 0; //0 es el nombre de la .exe actual
                int cantParam = System.Environment.GetCommandLineArgs().Length;
                foreach (string str in System.Environment.GetCommandLineArgs())
                {
                    //recorrido de lista de tipo string sobre los parametros es solo si los parametros son mayores a 1
                    if (index != 0)
                    {
                        if (index == cantParam - 1)
                        {
                            cadenaParametros = cadenaParametros + str;
                        }
                        else
                        {
                            cadenaParametros = cadenaParametros + str + sepParam;
                        }
                    }
                    index = index + 1;
                }
                cadenaParametros = cadenaParametros.Trim();
            }

        }
    }
}
