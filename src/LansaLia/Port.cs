/*
 * Plain data carriers: myacction is one motion frame (seven positions, six output positions, Dac
 * values, time), and mySpecial is one register write.
 */
namespace LansaLia
{
    class myacction
    {
        public int[] position = new int[7];
        public int[]  XYZUVW = new int[6];
        public  int[] Dac = new int[4];
        public  int line=0;
        public int time=10;
        public short BaseDout=0;
    }
    class mySpecial
    {
        public short  RegStart=0;
        public short  RegNum=0;
        public short  RegData=0;
    }
}
