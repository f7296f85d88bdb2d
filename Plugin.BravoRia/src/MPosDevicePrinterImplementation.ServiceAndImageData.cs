using System;
using System.Threading.Tasks;
#if WINDOWS_UWP
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.UI.Xaml.Media.Imaging;
#endif

using Plugin.BravoRia.Abstractions;
using static Plugin.BravoRia.Abstractions.MPosConstants;
using static Plugin.BravoRia.MPosImagePrintCommand;

namespace Plugin.BravoRia
{
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        #region override

        async public Task<int> openService(uint deviceId, uint timeout = 10000)
        {
            MPosDebug.WriteLine("PrinterImplementation openService : START", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation openService : deviceId = " + deviceId
                                        + ", timeout = " + timeout, _DebugId);
            MPosDebug.WriteLine("PrinterImplementation openService : InterfaceType = " + InterfaceType
                                        + ", _ConnectionString = " + _ConnectionString, _DebugId);
            MPosDebug.WriteLine("PrinterImplementation openService : CommandMode = " + CommandMode, _DebugId);

            if (IsOpen)
            {
                MPosDebug.WriteLine("PrinterImplementation openService : MPOS_ALREADY_OPEN", _DebugId);
                MPosDebug.WriteLine("PrinterImplementation openService : END", _DebugId);
                return MPosResult.MPOS_ALREADY_OPEN;
            }

            _MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, (int)CommandMode);
            if (_MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation openService : MPosConnectionBuilder.Current.Build failed.", _DebugId);
                MPosDebug.WriteLine("PrinterImplementation openService : END", _DebugId);
                return MPosResult.MPOS_FAIL_UNABLE_TO_OPEN;
            }

            // Prepare for communication
            int rCode = MPosResult.MPOS_SUCCESS;
            try
            {
                _DeviceDataProcessor.initDataStream();

                _MPosConnection.addDataReadEvent(onDataReadEvent);
                _MPosConnection.addDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.addConnectedEvent(onConnectedEvent);
                _MPosConnection.addStatusUpdateEvent(onStatusUpdateEvent);

                // Open printer for communication
                if (await _MPosConnection.openAsync(DeviceType, timeout))
                {
                    IsOpen = true;

                    if (CommandMode != MPosCommandMode.EpsonCompatibility)
                    {
                        if (deviceId <= 0 || deviceId >= 255)
                        {
                            deviceId = (uint)await _MPosConnection.getLowestDeviceId(1000);
                        }
                        if (await _MPosConnection.isAvailableDeviceId(this, deviceId, 1000))
                        {
                            DeviceID = (int)deviceId;
                        }
                        else
                        {
                            IsOpen = false;
                        }
                    }
                    if (IsOpen)
                    {
                        _ModelName = "";
                        if (MPosResult.MPOS_SUCCESS == await getModelName(null))
                        {
                            // Output log.
                            MPosDebug.WriteLine("PrinterImplementation openService : _ModelName = " + _ModelName, _DebugId);
                            if (_ModelName.Contains("SRP") || _ModelName.Contains("SPP") ||
                                _ModelName.Contains("STP") || _ModelName.Contains("BGT"))
                            {
                                IsOpen = true;
                            }
                        }
                        else
                        {
                            IsOpen = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Output log.
                MPosDebug.WriteLine("PrinterImplementation openService : ex.Message = " + ex.Message, _DebugId);
                IsOpen = false;
            }
            // Judge Open
            if (!IsOpen)
            {
                await _MPosConnection.closeAsync(3);
                _MPosConnection = null;
                rCode = MPosResult.MPOS_FAIL_UNABLE_TO_OPEN;
            }
            else
            {
                // Automatic status back, without which statusUpdateEvent never fires.
                await _MPosConnection.writeAsync(DeviceID, new byte[] { GS, (byte)'a', 15 }, false, true, _WriteTimeoutMilliseconds);
                _AsbEnable = true;
                rCode = MPosResult.MPOS_SUCCESS;
            }
            // Record Id
            if (CommandMode == default(MPosCommandMode) && rCode == MPosResult.MPOS_SUCCESS)
            {
                MPosConnectionBuilderImplementation.AddDevice(DeviceID);
            }
            
            MPosDebug.WriteLine("PrinterImplementation openService : END", _DebugId);
            return rCode;
        }

        async public Task<int> openService(uint timeout = 10000)
        {
            if (IsOpen)
            {
                MPosDebug.WriteLine("PrinterImplementation openService : MPOS_ALREADY_OPEN", _DebugId);
                MPosDebug.WriteLine("PrinterImplementation openService : END", _DebugId);
                return MPosResult.MPOS_ALREADY_OPEN;
            }

            return await openService((uint)DeviceID, timeout);
        }

        async public Task<int> closeService(uint closeTimeout)
        {
            MPosDebug.WriteLine("PrinterImplementation closeService : START", _DebugId);
            if (CommandMode == default(MPosCommandMode))
            {
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
            }

            // Closing Processing
            IsOpen = false;
            _AsbEnable = false;
            _statusUpdateEvent = null;
            _dataEvent = null;

            _DeviceDataProcessor.clearDataStream();
            if (null != _MPosConnection)
            {
                _MPosConnection.removeStatusUpdateEvent(onStatusUpdateEvent);
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                await _MPosConnection.closeAsync(closeTimeout);
                _MPosConnection = null;
            }

            MPosDebug.WriteLine("PrinterImplementation closeService : END", _DebugId);
            return MPosResult.MPOS_SUCCESS;
        }
        async public Task<int> directIO(byte[] data)
        {
            MPosDebug.WriteLine("PrinterImplementation directIO : START", _DebugId);
            int writeBytes = 0, rCode = MPosResult.MPOS_SUCCESS;
            if (!IsOpen || null == _MPosConnection)
            {
                MPosDebug.WriteLine("PrinterImplementation directIO : MPOS_FAIL_NO_OPEN", _DebugId);
                MPosDebug.WriteLine("PrinterImplementation directIO : END", _DebugId);
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            if (data == null || data.Length <= 0)
            {
                MPosDebug.WriteLine("PrinterImplementation directIO : END : FAIL_INVALID_PARAMETER", _DebugId);
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            if (null != data)
            {
                MPosDebug.WriteLine("PrinterImplementation directIO : data.Length = " + data.Length, _DebugId);
                writeBytes = await _MPosConnection.writeAsync(DeviceID, data, true, true, 3000);
                MPosDebug.WriteLine("PrinterImplementation directIO : written bytes = " + writeBytes, _DebugId);

                if ((MPosByteArrayHelper.searchBytePattern(new byte[] { GS, (byte)'I' }, data).Count +
                    MPosByteArrayHelper.searchBytePattern(new byte[] { DLE, EOT }, data).Count) > 0)
                {
                    byte[] statusdata = null;
                    _DeviceDataProcessor.getDataFromMemoryStream(0,
                                                data => { statusdata = data; }, 1500);
                }
            }

            MPosDebug.WriteLine("PrinterImplementation directIO : END", _DebugId);
            rCode = (writeBytes > 0) ? MPosResult.MPOS_SUCCESS: MPosResult.MPOS_FAIL;

            return rCode;
        }
        async void onStatusUpdateEvent(int deviceId, byte[] data)
        {
            uint status = data != null && data.Length > 0 ? interpreteStatusData(data) : 0u;
            await Task.Run(() => { fireStatusUpdateEvent(status); });
        }
        #endregion

        #region print image
#if WINDOWS_UWP
        async public Task<byte[]> getPrintImageData(WriteableBitmap wb, int width, bool isCompress, 
                                                    Int32 brightness, Int32 alignment, bool isDithering)
        {
            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : START");
            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : WriteableBitmap");
            uint[] imagesize = new uint[2];
            byte[] imageData = null;
            byte[] PrintImageData = null;

            Guid bitmapEncoderGuid = Windows.Graphics.Imaging.BitmapEncoder.BmpEncoderId;
            Guid bitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.BmpDecoderId;
            StorageFile file = null;

            if (wb != null)
            {
                for (int i = 0; i < 6; i++)
                {
                    switch (i)
                    {
                        case 0:
                            bitmapEncoderGuid = Windows.Graphics.Imaging.BitmapEncoder.BmpEncoderId;
                            bitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.BmpDecoderId;
                            break;
                        case 1:
                            bitmapEncoderGuid = Windows.Graphics.Imaging.BitmapEncoder.PngEncoderId;
                            bitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.PngDecoderId;
                            break;
                        case 2:
                            bitmapEncoderGuid = Windows.Graphics.Imaging.BitmapEncoder.JpegEncoderId;
                            bitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.JpegDecoderId;
                            break;
                        case 3:
                            bitmapEncoderGuid = Windows.Graphics.Imaging.BitmapEncoder.GifEncoderId;
                            bitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.GifDecoderId;
                            break;
                        case 4:
                            bitmapEncoderGuid = Windows.Graphics.Imaging.BitmapEncoder.TiffEncoderId;
                            bitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.TiffDecoderId;
                            break;
                        case 5:
                            bitmapEncoderGuid = Windows.Graphics.Imaging.BitmapEncoder.JpegXREncoderId;
                            bitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.JpegXRDecoderId;
                            break;
                    }
                    file = await writeableBitmapToStorageFile(wb, bitmapEncoderGuid);
                    if (file != null)
                    {
                        imageData = await getResizedPixelData(file, bitmapDecoderGuid, width, imagesize);
                        file = null;
                        await deleteTempImageFile();
                    }

                    if (imageData != null)
                    {
                        if (isCompress)
                        {
                            PrintImageData = getRleCmd(imageData, imagesize[0], imagesize[1], (uint)brightness, alignment, isDithering);
                        }
                        else
                        {
                            PrintImageData = getGSv0Cmd(imageData, imagesize[0], imagesize[1], (uint)brightness, alignment, isDithering);
                        }
                        break;
                    }
                    else
                    {
                        imageData = null;
                    }
                }
            }

            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : END");
            return PrintImageData;
        }
        async public Task<byte[]> getPrintImageData(BitmapDecoder decoder, int width, bool isCompress,
                                Int32 brightness, Int32 alignment, bool isDithering)
        {
            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : START");

            byte[] PrintImageData = null;

            try
            {
                uint renderedWidth = 0;
                uint renderedHeight = 0;

                if (width == MPosExportWidthDefine.MPOS_BITMAP_ORIGINAL_SIZE)
                {
                    renderedWidth = decoder.PixelWidth;
                    renderedHeight = decoder.PixelHeight;
                }
                else
                {
                    renderedWidth = (uint)width;
                    renderedHeight = decoder.PixelHeight * renderedWidth / decoder.PixelWidth;
                }

                BitmapTransform transform = new BitmapTransform
                {
                    ScaledWidth = renderedWidth,
                    ScaledHeight = renderedHeight,
                };

                PixelDataProvider provider = await decoder.GetPixelDataAsync(
                        BitmapPixelFormat.Bgra8,
                        BitmapAlphaMode.Straight,
                        transform,
                        ExifOrientationMode.IgnoreExifOrientation,
                        ColorManagementMode.DoNotColorManage
                );

                byte[] src_data = provider.DetachPixelData();

                if (isCompress)
                {
                    PrintImageData = getRleCmd(src_data, renderedWidth, renderedHeight, (uint)brightness, alignment, isDithering);
                }
                else
                {
                    PrintImageData = getGSv0Cmd(src_data, renderedWidth, renderedHeight, (uint)brightness, alignment, isDithering);
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("PrinterImplementation getPrintImageData : ex = " + ex.Message);
            }

            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : END");
            return PrintImageData;
        }
#endif
        #endregion
    }
}
