/*
 * Defines the payload layouts MyUDPMessage can build: register, three-axis or six-axis data.
 */
namespace BlendDemo
{
    enum MsgKind { Reg, Play3Axis, Play6Axis };
}
