// The admin settings screen: colour pickers on the colour boxes, the theme colour box shown with its check box,
// and the possible reasons of a failed connection.
$(function () {
    $('.scp-color').colorpicker();
    $('.scp-theme-check input').change(function () { $('.scp-theme-wrapper').toggle(this.checked); });
    $('.scp-reasons-link').click(function () { $('.scp-reasons').toggle(); return false; });
});
