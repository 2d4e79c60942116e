using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Alvario.Modules.Payment
{
    /// <summary>
    /// Represents an in-game purchasable item
    /// </summary>
    public class PaymentItem
    {
        /// <summary>
        /// E.g. currency, godmode, ..
        /// </summary>
        public int Value;

        /// <summary>
        /// E.g. currency, godmode, ..
        /// </summary>
        public int BonusValue;

        /// <summary>
        /// E.g. Currncy tier
        /// </summary>
        public string Tier;

        /// <summary>
        /// Supports several use-cases
        /// </summary>  
        public bool IsBonusOffer;

        /// <summary>
        /// The item's payment package. Must be configured as a 'consumable product' on Google Play!
        /// </summary>
        public string PackageId;

        /// <summary>
        /// Type of product 
        /// </summary>
        public ProductType Type;

        /// <summary>
        /// When having bonus offers you can reference other items
        /// </summary>
        public List<int> BonusItems; 

        /// <summary>
        /// Percent by which BonusValue differs from Value, rounded to an int. For example, 10 and
        /// 20 give (0.5 - 1) * 100 = -50. Value must be nonzero: at 0 the float division gives
        /// infinity or NaN before rounding.
        /// </summary>
        public int Discount
        {
            get { return Mathf.RoundToInt(((float) BonusValue/Value - 1f)*100f); }
        }

        /// <summary>
        /// Amount of in-game currency the item grants
        /// </summary>
        public int IngameCurrency;
    }
}
