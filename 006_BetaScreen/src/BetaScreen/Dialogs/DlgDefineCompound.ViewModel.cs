/*
 * Backs the dialog in which one test substance for a headstage cycle is entered or, when editing
 * is off, only shown. The dose is stored in picomolar on the shared PropertyCompound, while the
 * dialog shows it as a magnitude plus a unit from pM to mM. Setting Dose or SelectedDoseUnit
 * recomputes the stored picomolar value through UpdateDoseInPicoMole. Setting DoseInPicoMole goes
 * the other way through UpdateViewModelUnit, which picks the largest unit that divides the value
 * evenly. The constructor runs that conversion once so the shown pair matches the stored dose.
 */
using System;
using System.Collections.Generic;

using CaldaNor;

using WpfTools.MVVM;


namespace BetaScreen.Dialogs
{
    public class DlgNextCompoundViewModel : ViewModelBase
    {
        #region a. Definitions
        /// <summary>
        /// Unit symbols in ascending order; each is a factor of 1000 above the one before, as the
        /// multipliers in UpdateDoseInPicoMole show.
        /// </summary>
        private const string psym = "pM";
        private const string nsym = "nM";
        private const string μsym = "µM";
        private const string msym = "mM";
        #endregion a. Definitions


        #region b. Fields
        private PropertyCompound propertyCompound;
        private InfoHeadstage infoHeadstage;
        private long dose;
        private string selectedDoseUnit = psym;
        private bool canEdit;
        #endregion b. Fields


        #region c. Properties
        public string Title
        {
            get { return $"Hs{infoHeadstage.Label} - Test substance definition"; }
        }

        public string ExplanatoryText
        {
            get { return GetExplanatoryText(); }
        }
    
        public string Compound
        {
            get { return this.propertyCompound.Compound; }
            set
            {
                this.propertyCompound.Compound = value;
                OnChanged("Compound");
            }
        }


        public long Dose
        {
            get { return this.dose; }
            set
            {
                this.dose = value;
                // Rewrites the stored picomolar dose from the new magnitude and the current unit,
                // e.g. 5 with nM stores 5000.
                UpdateDoseInPicoMole(this.dose, SelectedDoseUnit);
                OnChanged("Dose");
                OnChanged("DoseInPicoMole");
            }
        }


        public string SelectedDoseUnit
        {
            get { return this.selectedDoseUnit; }
            set
            {
                this.selectedDoseUnit = value;
                UpdateDoseInPicoMole(Dose, this.selectedDoseUnit);
                OnChanged("SelectedDoseUnit");
                OnChanged("DoseInPicoMole");
            }
        }


        public IReadOnlyList<string> SelectableDoseUnits
        {
            // A new list on each read, in the same order as the symbol constants.
            get { return new List<string>() {psym, nsym, μsym, msym}; }
        }


        public long DoseInPicoMole
        {
            get { return this.propertyCompound.Dose; }
            set
            {
                this.propertyCompound.Dose = value;
                // Re-derives magnitude and unit from the new value, which is why Dose and
                // SelectedDoseUnit are announced too.
                UpdateViewModelUnit();
                OnChanged("DoseInPicoMole");
                OnChanged("Dose");
                OnChanged("SelectedDoseUnit");
            }
        }


        public string Notes
        {
            get { return this.propertyCompound.Notes; }
            set
            {
                this.propertyCompound.Notes = value;
                OnChanged("Notes");
            }
        }
        
        
        public bool CanEdit
        {
            get { return this.canEdit; }
            // Set only by the constructor and raises no change notification.
            private set { this.canEdit = value; }
        }
        #endregion c. Properties


        #region d. Logic
        /// <summary>
        /// Builds with a fresh empty compound and headstage, with editing allowed.
        /// </summary>
        public DlgNextCompoundViewModel() : this(new PropertyCompound(), new InfoHeadstage(), true)
        {
        }


        public DlgNextCompoundViewModel(PropertyCompound nextCompound, InfoHeadstage infoHeadstage, bool allowEdit)
        {
            this.propertyCompound = nextCompound;
            this.infoHeadstage = infoHeadstage;
            CanEdit = allowEdit;

            UpdateViewModelUnit();
        }


        /// <summary>
        /// Chooses the largest unit that divides the stored picomolar dose evenly: 3000000 pM gives
        /// 3 µM, 1500 pM stays 1500 pM, and 0 matches the first test and shows as 0 mM. The
        /// magnitude must be set before the unit: setting Dose first briefly rewrites the stored
        /// value with the old unit, and the following unit assignment recomputes it from the new
        /// magnitude and unit, restoring the original amount.
        /// </summary>
        private void UpdateViewModelUnit()
        {  
            if (this.propertyCompound.Dose % (int)Math.Pow(10.0, 9.0) == 0)
            {
                Dose = (int)(this.propertyCompound.Dose / Math.Pow(10.0, 9.0));
                SelectedDoseUnit = msym;
                return;
            }

            if (this.propertyCompound.Dose % (int)Math.Pow(10.0, 6.0) == 0)
            {
                Dose = (int)(this.propertyCompound.Dose / Math.Pow(10.0, 6.0));
                SelectedDoseUnit = μsym;
                return;
            }

            if (this.propertyCompound.Dose % (int)Math.Pow(10.0, 3.0) == 0)
            {
                Dose = (int)(this.propertyCompound.Dose / Math.Pow(10.0, 3.0));
                SelectedDoseUnit = nsym;
                return;
            }

            Dose = this.propertyCompound.Dose;
            SelectedDoseUnit = psym;
        }


        private void UpdateDoseInPicoMole(long doseMagnitude, string selectedDoseUnit)
        {
            // A unit string matching none of the four symbols leaves the stored dose unchanged.
            bool isPico = selectedDoseUnit == psym;
            if (isPico)
                this.propertyCompound.Dose = doseMagnitude;

            if (selectedDoseUnit == nsym)
                this.propertyCompound.Dose = (long)(doseMagnitude * Math.Pow(10.0, 3.0));

            if (selectedDoseUnit == μsym)
                this.propertyCompound.Dose = (long)(doseMagnitude * Math.Pow(10.0, 6.0));

            if (selectedDoseUnit == msym)
                this.propertyCompound.Dose = (long)(doseMagnitude * Math.Pow(10.0, 9.0));
        }


        private string GetExplanatoryText()
        {
            string result = $"Hs{this.infoHeadstage.Label} (SN:{this.infoHeadstage.Serial}).";
            if (this.CanEdit)
                result += $" Cycle {this.propertyCompound.Index + 1}. Enter details of next test substance to dose";
            else
                result += $" Cycle {this.propertyCompound.Index + 1}. Details of the dosed test substance";
            result += ":";
            if (this.CanEdit)
                result += "\n(Compound ID must be unique. Do not use spaces,\nsemicolons, commas or other formatting signs;\ninstead, use dashes, underscores, or CamelCase.\nConcentration must be a non-zero natural number.)";
            return result;
        }
        #endregion d. Logic
    }
}
