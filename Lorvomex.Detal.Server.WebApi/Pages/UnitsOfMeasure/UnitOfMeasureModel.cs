/*
 * Holds a unit of measure's editable fields, where the count of decimal places both rounds the
 * conversion factor and sets the step size.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Lorvomex.Detal.Server.WebApi.Pages.UnitsOfMeasure {
    
    public class UnitOfMeasureModel {
        private int decimalsNumber;
        
        public int DecimalsNumber {
            get {
                return decimalsNumber;
            }
            // Rounding happens only when the count changes, so a Converter assigned afterwards
            // stays unrounded; Math.Round accepts 0 to 28 places and throws outside that range.
            set {
                if (decimalsNumber != value) {
                    decimalsNumber = value;
                    Converter = Math.Round(Converter, decimalsNumber);
                }
            }
        }
        
        public decimal Converter { get; set; }
        public decimal VolumetricConverter { get; set; }
        public int? Id { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? CreatedAt { get; set; }
        public int? ModifiedBy { get; set; }
        public DateTime? ModifiedAt { get; set; }
        public int ElementId { get; set; }
        public string Shortcut { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public bool IsWeight { get; set; }
        public bool IsVolumetric { get; set; }

        /// <summary>
        /// Smallest increment at this precision, e.g. 2 decimals gives 10^-2 = 0.01.
        /// </summary>
        public decimal Step => (decimal)Math.Pow(10, DecimalsNumber * -1);   

    }
}
