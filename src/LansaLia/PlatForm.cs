/*
 * Declares the PlatForm enumeration with members Axis4, Axis3yaw and Axis6.
 */
namespace LansaLia
{
    enum PlatForm { Axis4, Axis3yaw, Axis6 };



}
