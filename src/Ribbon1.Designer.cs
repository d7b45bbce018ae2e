namespace cyrovo
{
    partial class Ribbon1 : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        private System.ComponentModel.IContainer components = null;

        public Ribbon1()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Ribbon1));
            this.tabTools = this.Factory.CreateRibbonTab();
            this.groupFormat = this.Factory.CreateRibbonGroup();
            this.btnToggleHighlight = this.Factory.CreateRibbonButton();
            this.btnZebraFormat = this.Factory.CreateRibbonButton();
            this.btnFormatBangGioCong = this.Factory.CreateRibbonButton();
            this.groupTongHop = this.Factory.CreateRibbonGroup();
            this.btnTongHop = this.Factory.CreateRibbonButton();
            this.groupLuongCongNhat = this.Factory.CreateRibbonGroup();
            this.btnCopyNgayCongCongNhat = this.Factory.CreateRibbonButton();
            this.btnTodayPayCycle = this.Factory.CreateRibbonButton();
            this.btnUdfToValues = this.Factory.CreateRibbonButton();
            this.groupLuongCongNhan = this.Factory.CreateRibbonGroup();
            this.btnCopyNgayCongCongNhan = this.Factory.CreateRibbonButton();
            this.btnMergeFlSc = this.Factory.CreateRibbonButton();
            this.groupTextTools = this.Factory.CreateRibbonGroup();
            this.btnRemoveDiacritics = this.Factory.CreateRibbonButton();
            this.btnSeparateName = this.Factory.CreateRibbonButton();
            this.btnReadVnd = this.Factory.CreateRibbonButton();
            this.groupSecurity = this.Factory.CreateRibbonGroup();
            this.btnSignatureBadge = this.Factory.CreateRibbonButton();
            this.btnSignDocument = this.Factory.CreateRibbonButton();
            this.btnVerifySignature = this.Factory.CreateRibbonButton();
            this.btnInstallCert = this.Factory.CreateRibbonButton();
            this.groupAddonInfo = this.Factory.CreateRibbonGroup();
            this.btnAddonInfo = this.Factory.CreateRibbonButton();
            this.btnChangelog = this.Factory.CreateRibbonButton();
            this.btnInstallUdf = this.Factory.CreateRibbonButton();
            this.tabTools.SuspendLayout();
            this.groupFormat.SuspendLayout();
            this.groupTongHop.SuspendLayout();
            this.groupLuongCongNhat.SuspendLayout();
            this.groupLuongCongNhan.SuspendLayout();
            this.groupTextTools.SuspendLayout();
            this.groupSecurity.SuspendLayout();
            this.groupAddonInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabTools
            // 
            this.tabTools.Groups.Add(this.groupFormat);
            this.tabTools.Groups.Add(this.groupTongHop);
            this.tabTools.Groups.Add(this.groupLuongCongNhat);
            this.tabTools.Groups.Add(this.groupLuongCongNhan);
            this.tabTools.Groups.Add(this.groupTextTools);
            this.tabTools.Groups.Add(this.groupSecurity);
            this.tabTools.Groups.Add(this.groupAddonInfo);
            this.tabTools.Label = "CyroVo";
            this.tabTools.Name = "tabTools";
            // 
            // groupFormat
            // 
            this.groupFormat.Items.Add(this.btnToggleHighlight);
            this.groupFormat.Items.Add(this.btnZebraFormat);
            this.groupFormat.Items.Add(this.btnFormatBangGioCong);
            this.groupFormat.Label = "Công cụ format";
            this.groupFormat.Name = "groupFormat";
            // 
            // btnToggleHighlight
            // 
            this.btnToggleHighlight.Image = global::cyrovo.Properties.Resources.highlighter;
            this.btnToggleHighlight.Label = "Highlight (TẮT)";
            this.btnToggleHighlight.Name = "btnToggleHighlight";
            this.btnToggleHighlight.ShowImage = true;
            this.btnToggleHighlight.SuperTip = "Bật/tắt highlight dòng khi chọn ô.\nPhím tắt: Ctrl+Shift+H";
            this.btnToggleHighlight.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnToggleHighlight_Click);
            // 
            // btnZebraFormat
            // 
            this.btnZebraFormat.Image = global::cyrovo.Properties.Resources.zebra;
            this.btnZebraFormat.Label = "Format dòng xen kẽ";
            this.btnZebraFormat.Name = "btnZebraFormat";
            this.btnZebraFormat.ShowImage = true;
            this.btnZebraFormat.SuperTip = "Tô màu nền các dòng trong một vùng hoặc toàn bộ sheet xen kẽ theo màu được chọn (mặc định xám/trắng)\n Bỏ qua dòng đầu tiên.";
            this.btnZebraFormat.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnZebraFormat_Click);
            // 
            // btnFormatBangGioCong
            // 
            this.btnFormatBangGioCong.Image = global::cyrovo.Properties.Resources.table;
            this.btnFormatBangGioCong.Label = "Format bảng giờ công";
            this.btnFormatBangGioCong.Name = "btnFormatBangGioCong";
            this.btnFormatBangGioCong.ShowImage = true;
            this.btnFormatBangGioCong.SuperTip = "Định dạng nhanh bảng giờ công (đang phát triển).";
            this.btnFormatBangGioCong.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnFormatBangGioCong_Click);
            // 
            // groupTongHop
            // 
            this.groupTongHop.Items.Add(this.btnTongHop);
            this.groupTongHop.Label = "Công cụ chấm công";
            this.groupTongHop.Name = "groupTongHop";
            // 
            // btnTongHop
            // 
            this.btnTongHop.Image = global::cyrovo.Properties.Resources.att;
            this.btnTongHop.Label = "Tổng hợp vi phạm";
            this.btnTongHop.Name = "btnTongHop";
            this.btnTongHop.ShowImage = true;
            this.btnTongHop.SuperTip = "Tổng hợp các vi phạm chấm công từ các sheet ngày vào sheet Tổng hợp. \nChỉ khả dụng ở file checklist ra vào của IT";
            this.btnTongHop.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnTongHop_Click);
            // 
            // groupLuongCongNhat
            // 
            this.groupLuongCongNhat.Items.Add(this.btnCopyNgayCongCongNhat);
            this.groupLuongCongNhat.Items.Add(this.btnTodayPayCycle);
            this.groupLuongCongNhat.Items.Add(this.btnUdfToValues);
            this.groupLuongCongNhat.Label = "Lương Công Nhật";
            this.groupLuongCongNhat.Name = "groupLuongCongNhat";
            // 
            // btnCopyNgayCongCongNhat
            // 
            this.btnCopyNgayCongCongNhat.Image = global::cyrovo.Properties.Resources.att2;
            this.btnCopyNgayCongCongNhat.Label = "Sao chép giờ công (Công Nhật)";
            this.btnCopyNgayCongCongNhat.Name = "btnCopyNgayCongCongNhat";
            this.btnCopyNgayCongCongNhat.ShowImage = true;
            this.btnCopyNgayCongCongNhat.SuperTip = "Sao chép dữ liệu ngày công từ file bảng chấm công ngày vào file bảng chấm công tổng hợp.";
            this.btnCopyNgayCongCongNhat.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnCopyNgayCongCongNhat_Click);
            // 
            // btnTodayPayCycle
            // 
            this.btnTodayPayCycle.Image = global::cyrovo.Properties.Resources.paycycle;
            this.btnTodayPayCycle.Label = "Chu kỳ lương hôm nay";
            this.btnTodayPayCycle.Name = "btnTodayPayCycle";
            this.btnTodayPayCycle.ShowImage = true;
            this.btnTodayPayCycle.SuperTip = "Hiển thị chu kỳ lương của ngày hôm nay dựa trên Thứ Bảy bắt đầu kỳ";
            this.btnTodayPayCycle.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnTodayPayCycle_Click);
            // 
            // btnUdfToValues
            // 
            this.btnUdfToValues.Image = global::cyrovo.Properties.Resources._checked;
            this.btnUdfToValues.Label = "UDF → Giá trị";
            this.btnUdfToValues.Name = "btnUdfToValues";
            this.btnUdfToValues.ShowImage = true;
            this.btnUdfToValues.SuperTip = "Chuyển các ô dùng UDF (TimeDiff, GetPayCycle, ReadVND...) thành giá trị để tránh #NAME? khi gửi file ra máy không cài add-in.";
            this.btnUdfToValues.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnUdfToValues_Click);
            // 
            // groupLuongCongNhan
            // 
            this.groupLuongCongNhan.Items.Add(this.btnCopyNgayCongCongNhan);
            this.groupLuongCongNhan.Items.Add(this.btnMergeFlSc);
            this.groupLuongCongNhan.Label = "Lương Công Nhân";
            this.groupLuongCongNhan.Name = "groupLuongCongNhan";
            // 
            // btnCopyNgayCongCongNhan
            // 
            this.btnCopyNgayCongCongNhan.Image = global::cyrovo.Properties.Resources.att2;
            this.btnCopyNgayCongCongNhan.Label = "Sao chép thông tin";
            this.btnCopyNgayCongCongNhan.Name = "btnCopyNgayCongCongNhan";
            this.btnCopyNgayCongCongNhan.ShowImage = true;
            this.btnCopyNgayCongCongNhan.SuperTip = "Sao chép dữ liệu từ file chốt sản lượng tính lương vào file lương công nhân theo ngày.";
            this.btnCopyNgayCongCongNhan.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnCopyNgayCongCongNhan_Click);
            // 
            // btnMergeFlSc
            // 
            this.btnMergeFlSc.Image = global::cyrovo.Properties.Resources.merge;
            this.btnMergeFlSc.Label = "Gộp sheet FL/SC";
            this.btnMergeFlSc.Name = "btnMergeFlSc";
            this.btnMergeFlSc.ShowImage = true;
            this.btnMergeFlSc.SuperTip = "Gộp dữ liệu các sheet FL/SC. (Chỉ khả dụng với file chốt sản lượng)";
            this.btnMergeFlSc.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnMergeFlSc_Click);
            // 
            // groupTextTools
            // 
            this.groupTextTools.Items.Add(this.btnRemoveDiacritics);
            this.groupTextTools.Items.Add(this.btnSeparateName);
            this.groupTextTools.Items.Add(this.btnReadVnd);
            this.groupTextTools.Label = "Công cụ văn bản";
            this.groupTextTools.Name = "groupTextTools";
            // 
            // btnRemoveDiacritics
            // 
            this.btnRemoveDiacritics.Image = global::cyrovo.Properties.Resources.vien;
            this.btnRemoveDiacritics.Label = "Bỏ dấu Tiếng Việt";
            this.btnRemoveDiacritics.Name = "btnRemoveDiacritics";
            this.btnRemoveDiacritics.ShowImage = true;
            this.btnRemoveDiacritics.SuperTip = "Bỏ dấu tiếng Việt cho tất cả text trong vùng chọn.\nVí dụ: 'tiếng Việt' → 'tieng Viet'";
            this.btnRemoveDiacritics.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnRemoveDiacritics_Click);
            // 
            // btnSeparateName
            // 
            this.btnSeparateName.Image = global::cyrovo.Properties.Resources.hoten;
            this.btnSeparateName.Label = "Tách họ và tên";
            this.btnSeparateName.Name = "btnSeparateName";
            this.btnSeparateName.ShowImage = true;
            this.btnSeparateName.SuperTip = "Tách họ và tên thành các cột riêng biệt.\nVí dụ: 'Nguyễn Văn A' → 'Nguyễn Văn' và 'A'";
            this.btnSeparateName.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSeparateName_Click);
            // 
            // btnReadVnd
            // 
            this.btnReadVnd.Image = global::cyrovo.Properties.Resources.vnd;
            this.btnReadVnd.Label = "Đọc số VNĐ";
            this.btnReadVnd.Name = "btnReadVnd";
            this.btnReadVnd.ShowImage = true;
            this.btnReadVnd.SuperTip = "Đọc số tiền (ô hiện tại) thành chữ và copy vào clipboard";
            this.btnReadVnd.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnReadVnd_Click);
            // 
            // groupSecurity
            // 
            this.groupSecurity.Items.Add(this.btnSignatureBadge);
            this.groupSecurity.Items.Add(this.btnSignDocument);
            this.groupSecurity.Items.Add(this.btnVerifySignature);
            this.groupSecurity.Items.Add(this.btnInstallCert);
            this.groupSecurity.Label = "Công cụ bảo mật";
            this.groupSecurity.Name = "groupSecurity";
            // 
            // btnSignatureBadge
            // 
            this.btnSignatureBadge.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnSignatureBadge.Image = global::cyrovo.Properties.Resources.none;
            this.btnSignatureBadge.Label = "Chưa ký";
            this.btnSignatureBadge.Name = "btnSignatureBadge";
            this.btnSignatureBadge.ShowImage = true;
            this.btnSignatureBadge.SuperTip = "Hiển thị trạng thái chữ ký số của tài liệu hiện tại.";
            this.btnSignatureBadge.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSignatureBadge_Click);
            // 
            // btnSignDocument
            // 
            this.btnSignDocument.Image = global::cyrovo.Properties.Resources.signature;
            this.btnSignDocument.Label = "Ký tài liệu";
            this.btnSignDocument.Name = "btnSignDocument";
            this.btnSignDocument.ShowImage = true;
            this.btnSignDocument.SuperTip = "Ký số tài liệu Excel hiện tại bằng chứng chỉ CyroVo.\nChữ ký sẽ không còn hợp lệ nếu nội dung bị thay đổi.";
            this.btnSignDocument.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSignDocument_Click);
            // 
            // btnVerifySignature
            // 
            this.btnVerifySignature.Image = global::cyrovo.Properties.Resources.verify;
            this.btnVerifySignature.Label = "Xác thực chữ ký";
            this.btnVerifySignature.Name = "btnVerifySignature";
            this.btnVerifySignature.ShowImage = true;
            this.btnVerifySignature.SuperTip = "Xác thực chữ ký số của tài liệu hiện tại.\nKiểm tra xem nội dung có bị thay đổi sau khi ký hay không.";
            this.btnVerifySignature.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnVerifySignature_Click);
            // 
            // btnInstallCert
            // 
            this.btnInstallCert.Image = global::cyrovo.Properties.Resources.certificate;
            this.btnInstallCert.Label = "Tạo chứng chỉ";
            this.btnInstallCert.Name = "btnInstallCert";
            this.btnInstallCert.ShowImage = true;
            this.btnInstallCert.SuperTip = "Tạo chứng chỉ số cá nhân của bạn.\nMỗi người dùng cần tạo chứng chỉ riêng để ký tài liệu.\nChứng chỉ này dùng để xác định danh tính người ký.";
            this.btnInstallCert.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnInstallCert_Click);
            // 
            // groupAddonInfo
            // 
            this.groupAddonInfo.Items.Add(this.btnAddonInfo);
            this.groupAddonInfo.Items.Add(this.btnChangelog);
            this.groupAddonInfo.Items.Add(this.btnInstallUdf);
            this.groupAddonInfo.Label = "Về Add-in";
            this.groupAddonInfo.Name = "groupAddonInfo";
            // 
            // btnAddonInfo
            // 
            this.btnAddonInfo.Image = global::cyrovo.Properties.Resources.info;
            this.btnAddonInfo.Label = "Thông tin";
            this.btnAddonInfo.Name = "btnAddonInfo";
            this.btnAddonInfo.ShowImage = true;
            this.btnAddonInfo.SuperTip = "Hiển thị thông tin phiên bản và tác giả Add-in.";
            this.btnAddonInfo.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnAddonInfo_Click);
            // 
            // btnChangelog
            // 
            this.btnChangelog.Image = global::cyrovo.Properties.Resources.changelog;
            this.btnChangelog.Label = "Changelog";
            this.btnChangelog.Name = "btnChangelog";
            this.btnChangelog.ShowImage = true;
            this.btnChangelog.SuperTip = "Xem các thay đổi (thêm tính năng, sửa lỗi, tối ưu) của phiên bản hiện tại.";
            this.btnChangelog.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnChangelog_Click);
            // 
            // btnInstallUdf
            // 
            this.btnInstallUdf.Image = global::cyrovo.Properties.Resources.repair;
            this.btnInstallUdf.Label = "Cài lại UDF";
            this.btnInstallUdf.Name = "btnInstallUdf";
            this.btnInstallUdf.ShowImage = true;
            this.btnInstallUdf.SuperTip = resources.GetString("btnInstallUdf.SuperTip");
            this.btnInstallUdf.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnInstallUdf_Click);
            // 
            // Ribbon1
            // 
            this.Name = "Ribbon1";
            this.RibbonType = "Microsoft.Excel.Workbook";
            this.Tabs.Add(this.tabTools);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.Ribbon1_Load);
            this.tabTools.ResumeLayout(false);
            this.tabTools.PerformLayout();
            this.groupFormat.ResumeLayout(false);
            this.groupFormat.PerformLayout();
            this.groupTongHop.ResumeLayout(false);
            this.groupTongHop.PerformLayout();
            this.groupLuongCongNhat.ResumeLayout(false);
            this.groupLuongCongNhat.PerformLayout();
            this.groupLuongCongNhan.ResumeLayout(false);
            this.groupLuongCongNhan.PerformLayout();
            this.groupTextTools.ResumeLayout(false);
            this.groupTextTools.PerformLayout();
            this.groupSecurity.ResumeLayout(false);
            this.groupSecurity.PerformLayout();
            this.groupAddonInfo.ResumeLayout(false);
            this.groupAddonInfo.PerformLayout();
            this.ResumeLayout(false);
        }

        internal Microsoft.Office.Tools.Ribbon.RibbonTab tabTools;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupFormat;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupTongHop;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupLuongCongNhat;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupLuongCongNhan;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupTextTools;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupSecurity;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupAddonInfo;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnToggleHighlight;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnZebraFormat;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnFormatBangGioCong;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnTongHop;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnCopyNgayCongCongNhat;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnTodayPayCycle;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnUdfToValues;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnCopyNgayCongCongNhan;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnMergeFlSc;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnRemoveDiacritics;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSeparateName;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnReadVnd;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSignatureBadge;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSignDocument;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnVerifySignature;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnInstallCert;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnAddonInfo;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnChangelog;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnInstallUdf;
    }

    partial class ThisRibbonCollection
    {
        internal Ribbon1 Ribbon1
        {
            get { return this.GetRibbon<Ribbon1>(); }
        }
    }
}
