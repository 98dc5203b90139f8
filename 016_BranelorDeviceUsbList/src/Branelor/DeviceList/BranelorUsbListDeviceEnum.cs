using System;

namespace Branelor.DeviceList
{
    // Enum for identify the device type
    // device with the id value are reusable devices
    // from 9000 are not additionally reserved
    public enum BranelorUsbListDeviceEnum
    {
        /// <summary>
        /// 0 is the enum's default value, so an unset field of this type reads as
        /// BRANELOR_DEVICE_ANY.
        /// </summary>
        BRANELOR_DEVICE_ANY = 0,
        /// <summary>
        /// Every member has an explicit value, so reordering or inserting entries does not renumber
        /// the existing ones.
        /// </summary>
        BRANELOR_GENERIC_DEVELOPMENT_DEVICE = 1,
        BRANELOR_DEVICE_USB = 2,
        BRANELOR_MCCARD_DEVICE = 3,	//board 0
        BRANELOR_STG_DEVICE = 4,	// 32 channel stimulator
        BRANELOR_MEAUSB_DEVICE = 5,	// 12 channel MEA
        BRANELOR_MEA_DEVICE = 6,	// 9 channel MEA/PGA
        BRANELOR_OCTOPOT_DEVICE = 7,	// 16 channel potentiostat
        BRANELOR_TERSENS_DEVICE = 8,	// 6 channel CO2, O2 sensor
        BRANELOR_PGA_DEVICE = 9,	// 60 channel amplifier
        BRANELOR_PCX_DEVICE = 10,	// 60 channel amplifier
        BRANELOR_TCX_DEVICE = 11,	// 60 channel amplifier
        BRANELOR_FCX_DEVICE = 12,	// 60 channel amplifier
        BRANELOR_RETINA_LED_DEVICE = 13,	// led stimulator
        BRANELOR_MEA_SWITCH_DEVICE = 14,	// switch matrix
        BRANELOR_MEA_IMPEDANCE_DEVICE = 15,	// impedance measurement
        BRANELOR_CHANNELTEST_DEVICE = 16,	// test server and Inside the Box
        BRANELOR_SW2TO64_DEVICE = 17,
        BRANELOR_RETINA_AMS_DONGLE = 18,
        BRANELOR_PATHIDENT_DEVICE = 19, // planar patch clamp amplifier
        BRANELOR_ROBO_DEVICE = 20, // robotic system
        BRANELOR_ROBOOCYTE2_DEVICE = 21,
        BRANELOR_ROBOINJECT_DEVICE = 22,
        BRANELOR_HICLAMP_DEVICE = 23, // high current clamp amplifier
        BRANELOR_ENCAPSULATOR_DEVICE = 24,
        BRANELOR_MEASURETABLE_DEVICE = 25,
        BRANELOR_HLA_DEVICE = 26,
        BRANELOR_PPS_DEVICE = 27,  // Pressure pump system
        BRANELOR_LANDAVAN_STIMULATOR_DEVICE = 28,
        BRANELOR_NF_GEN_DEVICE = 29,   // Multi function generator
        BRANELOR_SAFEIS_DEVICE = 30,
        BRANELOR_PERISTALTIC_PUMP_DEVICE = 31,
        BRANELOR_EXTERN_BC_TESTER_DEVICE = 32, // for extern BC Testsystem
        BRANELOR_SOFTWARE_DONGLE_DEVICE = 33,
        NET = 34,
        /// <summary>
        /// These two sit apart from the consecutive run 0 to 34.
        /// </summary>
        ALA_VC3_DEVICE = 9990,
        BRANELOR_DEVICE_USB_CYPRESS = 9991 // alzheimer interface
    }
}
