/*
 * Stores per-order transaction records as files in this assembly's machine-scoped isolated
 * storage, named from the order id plus ".order", using DataContractSerializer. Saving overwrites
 * an existing record. Reading returns null on any failure, and deleting swallows every error, so
 * only saving throws. Also picks an error message and rewrites phone numbers.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.Serialization;
using UDS.Core.Interfaces;

namespace Resto.Front.Api.UDS
{
    /// <summary>
    /// Вспомогательный класс UDS Game для работы со справочником
    /// </summary>
    public static class UDSHelper
    {
        #region Номера телефонов клиентов

        private const int PHONE_LENGTH_BEL = 12;
        private const int PHONE_LENGTH_RUS = 11;
        private const int PHONE_LENGTH_UKR = 12;
        private const int PHONE_LENGTH_KAZ = 10;

        #endregion

        #region Transactions storage

        private static void SerializeToFile<T>(T obj, string filename)
        {
            var serializer = new DataContractSerializer(typeof(T));

            // FileMode.Create replaces any existing file of the same name, so a second save for an
            // order overwrites the first.
            using (var storageFile = IsolatedStorageFile.GetMachineStoreForAssembly())
            using (IsolatedStorageFileStream fs = new IsolatedStorageFileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write, storageFile))
            {
                serializer.WriteObject(fs, obj);
            }
        }

        private static T DeserializeFromFile<T>(string filename)
        {
            var serializer = new DataContractSerializer(typeof(T));

            var storageFile = IsolatedStorageFile.GetMachineStoreForAssembly();

            using (storageFile)
            {
                using (IsolatedStorageFileStream fs = new IsolatedStorageFileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, storageFile))
                {
                    return (T)serializer.ReadObject(fs);
                }
            } 
        }

        /// <summary>
        /// Goes down only one level: when A wraps B and B wraps C, the message of B is returned.
        /// </summary>
        public static string GetErrorMessage(Exception ex)
        {
            if (ex.InnerException != null)
                return ex.InnerException.Message;
            else
                return ex.Message;
        }

        public static void SaveTransactionInfo(UdsTransactionInfo transactionInfo)
        {
            if (transactionInfo == null)
            {
                throw new ArgumentNullException(nameof(transactionInfo));
            }
            // An empty id would give every such record the same file name, so it is rejected
            // before anything is written.
            if (transactionInfo.OrderId == Guid.Empty)
            {
                throw new InvalidOperationException("SaveTransactionInfo: ID заказа не может быть пустым!");
            }
            SerializeToFile(transactionInfo, $"{transactionInfo.OrderId}.order");
        }

        public static void DeleteTransactionInfo(Guid orderId)
        {
            try 
            { 
                var filename = $"{orderId}.order";

                using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetMachineStoreForAssembly())
                {
                    // Any error raised here is swallowed by the empty catch below, so this method
                    // never throws.
                    storageFile.DeleteFile(filename);
                }
            } 
            catch 
            {
            }
        }

        public static UdsTransactionInfo GetTransactionInfo(Guid orderId)
        {
            try
            {
                // A missing or unreadable file ends in the catch, so null means there is no usable
                // record for this order.
                return DeserializeFromFile<UdsTransactionInfo>($"{orderId}.order"); 
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Example: the 11-character 89001234567 becomes +79001234567. Any other length or first
        /// character is returned unchanged, and a null phone throws on Length.
        /// </summary>
        public static string NormalizePhone(string phone)
        {
            if (phone.Length == PHONE_LENGTH_RUS && phone.First() == '8')
            {
                return "+7" + phone.Substring(1);
            }
            return phone;
        }
        #endregion
    }
}
