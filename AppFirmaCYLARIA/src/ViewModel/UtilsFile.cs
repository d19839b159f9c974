/*
 * Deletes a file and reports success by checking afterwards that it no longer exists.
 */
using System;
using System.IO;

namespace AppFirmaCYLARIA.ViewModel
{
    class UtilsFile
    {

        public Boolean deleteFile(String pathFile)
        {
            Boolean delete = false;
            try
            {

                File.Delete(pathFile);

                // A missing file does not make File.Delete throw, so a path that never existed
                // also returns true.
                if (File.Exists(pathFile))
                {
                    delete = false;

                }
                else
                {
                    delete = true;
                }


            }
            catch (Exception e)
            {

                delete = false;
            }

            return delete;
        }

    }
}
