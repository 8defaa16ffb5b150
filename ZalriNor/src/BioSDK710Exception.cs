/*
 * Wraps an integer biometric SDK error code in an exception and turns it into readable text. Each
 * instance fills its own code-to-message table in its constructor, and ShowError looks the stored
 * code up in that table.
 */
using System;
using System.Collections.Generic;
using ZalriNor;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace ZalriNor
{
    public class BioSDK710Exception : Exception
    {
        public int errorCode
        {
            get { return _errorCode; }
            set { _errorCode = value; }
        }
        
        /// <summary>
        /// Built per instance, so each exception carries its own copy of the fixed message table.
        /// </summary>
        private Dictionary<int, string> errorDictionary = new Dictionary<int, string>();
        /// <summary>
        /// The parameterless constructor leaves this value in place.
        /// </summary>
        private int _errorCode = (int)ENUM_BSP_ERROR_CODES.BSP_ERR_HANDLE;
        public BioSDK710Exception() 
        {
            InitializeErrorTable();
        }
       
        public BioSDK710Exception(int error) 
        {
            errorCode = error;
            InitializeErrorTable();
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a repeated key, so every enum member listed
        /// here must have a distinct value, or construction fails.
        /// </summary>
        private void InitializeErrorTable()
        {
            errorDictionary.Add((int)ENUM_BSP_ERROR_CODES.BSP_ERR_PASSWORD, "Invalid password");
            errorDictionary.Add((int)ENUM_BSP_ERROR_CODES.BSP_ERR_LICENSE, "Invalid license");
            errorDictionary.Add((int)ENUM_BSP_ERROR_CODES.BSP_ERR_PARAM, "Invalid input function parameters");
            errorDictionary.Add((int)ENUM_BSP_ERROR_CODES.BSP_ERR_MEM, "Error on Memory Allocation");
            errorDictionary.Add((int)ENUM_BSP_ERROR_CODES.BSP_ERR_SUPPORT, "Error on unsupport function input");
            errorDictionary.Add((int)ENUM_BSP_ERROR_CODES.BSP_ERR_EXTRACT, "Error on feature extraction");
            errorDictionary.Add((int)ENUM_BSP_ERROR_CODES.BSP_ERR_MATCH, "Error on feature matching");
            errorDictionary.Add((int)ENUM_BSP_ERROR_CODES.BSP_ERR_FAIL, "Unknown failure");
            errorDictionary.Add((int)ENUM_BSP_ERROR_CODES.BSP_WRN_BASE, "Internal state or OS error");
            errorDictionary.Add((int)ENUM_BSP_ERROR_CODES.BSP_WRN_OUT_OF_MEMORY, "Memory allocation failure");
            errorDictionary.Add((int)ENUM_BSP_ERROR_CODES.BSP_WRN_INVALID_INPUT, "Invalid input");
            errorDictionary.Add((int)ENUM_BSP_ERROR_CODES.BSP_WRN_INVALID_HANDLE, "Invalid handle");
        }

        public string ShowError()
        {
            string ret;
            // A listed code comes back prefixed with its number, for example "<code>: Invalid
            // handle"; any unlisted code gets a fixed text without the number.
            if (errorDictionary.TryGetValue(errorCode, out ret))
                ret = errorCode.ToString()+": "+ret;
            else
                ret = "Unknown error";

            return ret;
        }
       
    }

   
}
