/*
 * Holds the payment server's JSON reply for JsonUtility.FromJson; Result, ErrorCode and Message
 * decide how ServerPaymentRequest proceeds.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Alvario.Modules.Payment
{
    [Serializable]
    public class ServerResponse
    {
        [SerializeField]
        public string Message;
        [SerializeField]
        public string ErrorCode;
        [SerializeField]
        public string Result;
    }
}
