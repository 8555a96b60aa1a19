using System;
using System.Linq;
using WinDebloat.Helpers;
using Xunit;

namespace WinDebloat.Tests
{
    public class SellazaPipeParametersTests
    {
        [Fact]
        public void Parameters_ReadBackInTheOrderWritten()
        {
            SellazaPipeHelper.SellazaPipeParameters oOut = new SellazaPipeHelper.SellazaPipeParameters();
            oOut.WriteParameterInt(1);
            oOut.WriteParameterString("Exit");
            oOut.WriteParameterBinary(new byte[] { 7, 8, 9 });

            SellazaPipeHelper.SellazaPipeParameters oIn = new SellazaPipeHelper.SellazaPipeParameters(oOut.GetOutput());

            Assert.True(oIn.ReadParameterInt(out int iValue));
            Assert.Equal(1, iValue);
            Assert.True(oIn.ReadParameterString(out string sValue));
            Assert.Equal("Exit", sValue);
            Assert.True(oIn.ReadParameterBinary(out byte[] cbValue));
            Assert.Equal(new byte[] { 7, 8, 9 }, cbValue);
            Assert.False(oIn.ReadParameterInt(out iValue));
        }

        [Fact]
        public void Parameter_LengthPastTheEnd_GivesNothing()
        {
            byte[] cbData = BitConverter.GetBytes(100).Concat(new byte[] { 1, 2 }).ToArray();
            SellazaPipeHelper.SellazaPipeParameters oIn = new SellazaPipeHelper.SellazaPipeParameters(cbData);

            Assert.False(oIn.ReadParameterBinary(out byte[] cbValue));
            Assert.Null(cbValue);
        }
    }
}
