namespace cyrovo.Models
{
    /// <summary>
    /// One employee's attendance violations: missed punches, late/early, absences.
    /// </summary>
    public class ViolationSummary
    {
        public ViolationSummary(string hoTen, string boPhan, int khongChamCong, int treSom, int vang)
        {
            HoTen = hoTen;
            BoPhan = boPhan;
            KhongChamCong = khongChamCong;
            TreSom = treSom;
            Vang = vang;
        }

        public string HoTen { get; }
        public string BoPhan { get; }
        public int KhongChamCong { get; }
        public int TreSom { get; }
        public int Vang { get; }

        /// <summary>Absences are not counted: "Tổng vi phạm (không tính vắng)".</summary>
        public int TotalViolations => KhongChamCong + TreSom;

        /// <summary>The summed counts, with this summary's name and department.</summary>
        public ViolationSummary Add(ViolationSummary other) =>
            new ViolationSummary(HoTen, BoPhan, KhongChamCong + other.KhongChamCong, TreSom + other.TreSom, Vang + other.Vang);
    }
}
