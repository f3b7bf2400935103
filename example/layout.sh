#!/bin/bash
# Lays out the generated example site in site/ from the built assemblies, the modules' .ascx files,
# manifests, resources and assets, and the third-party assets from npm (package.json).
# Called by build.sh after dotnet build, with the repo root as the current directory.
set -e
shopt -s nullglob
npm install --no-audit --no-fund --loglevel=error
rm -rf site
mkdir -p site/bin site/Scripts
cp example/Default.aspx example/web.config site/
cp 001_CustomerPortal/bin/Debug/net48/*.dll site/bin/
cp 002_Data/bin/Debug/net48/*.dll site/bin/
cp node_modules/jquery/dist/jquery.min.js site/Scripts/

# module NAME PROJECT ASCX_FOLDERS...: DesktopModules/NAME/ with the .ascx files, manifest, resources and own assets
module() {
    local d=site/DesktopModules/$1 p=$2
    shift 2
    mkdir -p $d/App_LocalResources $d/Assets/JS $d/Assets/CSS
    for dir; do for f in $dir/*.ascx; do cp $f $d/; done; done
    cp $p/*.dnn $d/
    cp $p/src/App_LocalResources/*.resx $d/App_LocalResources/
    [ ! -d $p/src/Assets ] || cp -r $p/src/Assets/. $d/Assets/
}
module CustomerPortal 001_CustomerPortal 001_CustomerPortal/src/CustomerPortal/Modules/CustomerPortal
module CustomerPortalAdmin 002_Data 002_Data/src/CustomerPortalAdmin/Modules/CustomerPortalAdmin

# Third-party assets, at the paths the controls register (ControlPath + "/Assets/...")
n=node_modules a=site/DesktopModules/CustomerPortalAdmin/Assets
cp $n/bootstrap/dist/js/bootstrap.min.js $a/JS/bootstrap-color.min.js
cp $n/bootstrap/dist/css/bootstrap.min.css $a/CSS/bootstrap-color.min.css
mkdir $a/fonts
cp $n/bootstrap/dist/fonts/* $n/font-awesome/fonts/* $a/fonts/
cp $n/bootstrap-colorpicker/dist/js/bootstrap-colorpicker.js $a/JS/
cp $n/bootstrap-colorpicker/dist/css/bootstrap-colorpicker.min.css $a/CSS/
cp $n/font-awesome/css/font-awesome.css $n/font-awesome/css/font-awesome.min.css $a/CSS/
a=site/DesktopModules/CustomerPortal/Assets
# fullcalendar 3 needs moment loaded before it, and the calendar registers fullcalendar.min.js alone
{ cat $n/moment/min/moment.min.js; echo; cat $n/fullcalendar/dist/fullcalendar.min.js; } > $a/JS/fullcalendar.min.js
cp $n/fullcalendar/dist/fullcalendar.css $a/CSS/
cp $n/block-ui/jquery.blockUI.js $a/JS/jquery.blockui.min.js
cp $n/font-awesome/css/font-awesome.min.css $a/CSS/
cp -r $n/font-awesome/fonts $a/
