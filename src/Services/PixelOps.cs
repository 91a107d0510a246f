/*
 * Builds three comparison bitmaps from two decoded BGRA images on a shared canvas as wide and as
 * tall as the larger of each dimension. Image A sits at the origin and image B is shifted by the
 * alignment offset, so canvas pixel (x, y) reads A at (x, y) and B at (x - Dx, y - Dy). Each
 * method fills a row buffer per canvas row and writes it at byte offset y*w*4 of the pixel buffer.
 * Invalidate at the end makes the control redraw, and canvas pixels covered by neither image stay
 * zero, which is fully transparent.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml.Media.Imaging;
using TheRevealer.Models;

namespace TheRevealer.Services;

/// <summary>
/// Pixel-level operations for image comparison.
/// Composes overlay, difference, and subtract views from two images.
/// </summary>
public static class PixelOps
{
	/// <summary>
	/// Where both images cover a pixel, each color channel is opacityA times A plus the remainder
	/// times B: at 0.7, channels of 200 and 100 give 170. Where only one image covers the pixel, it
	/// is copied with its own alpha.
	/// </summary>
	public static WriteableBitmap ComputeOverlay(
		ImageInfo imageA, ImageInfo imageB,
		AlignmentOffset offset, double opacityA)
	{
		int w = Math.Max(imageA.Width, imageB.Width);
		int h = Math.Max(imageA.Height, imageB.Height);
		var result = new WriteableBitmap(w, h);

		var pxA = imageA.GetPixels();
		var pxB = imageB.GetPixels();
		// Without both pixel buffers, an empty canvas of the right size is returned.
		if (pxA == null || pxB == null)
			return result;

		// Row strides in bytes, at four bytes per BGRA pixel.
		int pxBytesA = imageA.Width * 4;
		int pxBytesB = imageB.Width * 4;
		for (int y = 0; y < h; y++)
		{
			using var stream = result.PixelBuffer.AsStream();
			stream.Position = (long)y * w * 4;

			int ayA = y;
			int ayB = y - offset.Dy;

			// Rows below both images are skipped, and their bytes stay zero.
			if (ayA >= imageA.Height && ayB >= imageB.Height)
				continue;

			byte[] row = new byte[w * 4];

			for (int x = 0; x < w; x++)
			{
				int axA = x;
				int axB = x - offset.Dx;

				bool inA = ayA < imageA.Height && axA >= 0 && axA < imageA.Width;
				bool inB = ayB >= 0 && ayB < imageB.Height && axB >= 0 && axB < imageB.Width;

				int off = x * 4;
				if (inA && inB)
				{
					int iA = ayA * pxBytesA + axA * 4;
					int iB = ayB * pxBytesB + axB * 4;
					row[off + 2] = (byte)(pxA[iA + 2] * opacityA + pxB[iB + 2] * (1.0 - opacityA));
					row[off + 1] = (byte)(pxA[iA + 1] * opacityA + pxB[iB + 1] * (1.0 - opacityA));
					row[off + 0] = (byte)(pxA[iA] * opacityA + pxB[iB] * (1.0 - opacityA));
					// Blended pixels are always written opaque.
					row[off + 3] = 255;
				}
				else if (inA)
				{
					int iA = ayA * pxBytesA + axA * 4;
					row[off] = pxA[iA];
					row[off + 1] = pxA[iA + 1];
					row[off + 2] = pxA[iA + 2];
					row[off + 3] = pxA[iA + 3];
				}
				else if (inB)
				{
					int iB = ayB * pxBytesB + axB * 4;
					row[off] = pxB[iB];
					row[off + 1] = pxB[iB + 1];
					row[off + 2] = pxB[iB + 2];
					row[off + 3] = pxB[iB + 3];
				}
			}

			stream.Write(row, 0, row.Length);
		}

		result.Invalidate();
		return result;
	}

	/// <summary>
	/// A pixel counts as different when any of its four bytes differ or when only one image covers
	/// it. Differing pixels get the highlight color and matching ones a lightened grey. The
	/// percentage is taken over the whole canvas, so pixels covered by neither image count in the
	/// total but not as differences: 500 differing pixels on a 100x100 canvas give 5.0.
	/// </summary>
	public static (WriteableBitmap bitmap, double diffPercentage) ComputeDifference(
		ImageInfo imageA, ImageInfo imageB,
		AlignmentOffset offset,
		byte highlightR = 255, byte highlightG = 0, byte highlightB = 0)
	{
		int w = Math.Max(imageA.Width, imageB.Width);
		int h = Math.Max(imageA.Height, imageB.Height);
		var result = new WriteableBitmap(w, h);

		var pxA = imageA.GetPixels();
		var pxB = imageB.GetPixels();
		if (pxA == null || pxB == null)
			return (result, 0.0);

		int diff = 0, total = w * h;
		int pxBytesA = imageA.Width * 4;
		int pxBytesB = imageB.Width * 4;

		for (int y = 0; y < h; y++)
		{
			using var stream = result.PixelBuffer.AsStream();
			stream.Position = (long)y * w * 4;

			int ayA = y;
			int ayB = y - offset.Dy;
			byte[] row = new byte[w * 4];

			for (int x = 0; x < w; x++)
			{
				int axA = x;
				int axB = x - offset.Dx;
				bool inA = ayA < imageA.Height && axA >= 0 && axA < imageA.Width;
				bool inB = ayB >= 0 && ayB < imageB.Height && axB >= 0 && axB < imageB.Width;

				int off = x * 4;
				if (inA && inB)
				{
					int iA = ayA * pxBytesA + axA * 4;
					int iB = ayB * pxBytesB + axB * 4;
					bool same = pxA[iA] == pxB[iB]
						&& pxA[iA + 1] == pxB[iB + 1]
						&& pxA[iA + 2] == pxB[iB + 2]
						&& pxA[iA + 3] == pxB[iB + 3];
					if (!same)
					{
						diff++;
						row[off] = highlightB;
						row[off + 1] = highlightG;
						row[off + 2] = highlightR;
						row[off + 3] = 255;
					}
					else
					{
						// The average of A's three color channels is mapped into 128..255, so
						// black becomes 128 and white 255.
						int grey = (pxA[iA + 2] + pxA[iA + 1] + pxA[iA]) / 3;
						row[off] = (byte)(grey * 0.5 + 128);
						row[off + 1] = (byte)(grey * 0.5 + 128);
						row[off + 2] = (byte)(grey * 0.5 + 128);
						row[off + 3] = 255;
					}
				}
				else if (inA)
				{
					row[off] = highlightB;
					row[off + 1] = highlightG;
					row[off + 2] = highlightR;
					row[off + 3] = 255;
					diff++;
				}
				else if (inB)
				{
					row[off] = highlightB;
					row[off + 1] = highlightG;
					row[off + 2] = highlightR;
					row[off + 3] = 255;
					diff++;
				}
			}

			stream.Write(row, 0, row.Length);
		}

		result.Invalidate();
		// The check on total avoids division by zero for an empty canvas.
		return (result, total > 0 ? diff * 100.0 / total : 0.0);
	}

	/// <summary>
	/// In the overlap, B is inverted and averaged with A per channel, and A is then divided by that
	/// average and scaled to 255. Equal channels of 100 give an average of 127 and an output of
	/// 200, equal channels of 200 clamp to 255, and a zero average gives 255. Areas covered by one
	/// image copy that image's pixel.
	/// </summary>
	public static WriteableBitmap ComputeSubtract(
		ImageInfo imageA, ImageInfo imageB,
		AlignmentOffset offset)
	{
		int w = Math.Max(imageA.Width, imageB.Width);
		int h = Math.Max(imageA.Height, imageB.Height);
		var result = new WriteableBitmap(w, h);

		var pxA = imageA.GetPixels();
		var pxB = imageB.GetPixels();
		if (pxA == null || pxB == null)
			return result;

		int pxBytesA = imageA.Width * 4;
		int pxBytesB = imageB.Width * 4;

		for (int y = 0; y < h; y++)
		{
			using var stream = result.PixelBuffer.AsStream();
			stream.Position = (long)y * w * 4;

			int ayA = y;
			int ayB = y - offset.Dy;
			byte[] row = new byte[w * 4];

			for (int x = 0; x < w; x++)
			{
				int axA = x;
				int axB = x - offset.Dx;
				bool inA = ayA < imageA.Height && axA >= 0 && axA < imageA.Width;
				bool inB = ayB >= 0 && ayB < imageB.Height && axB >= 0 && axB < imageB.Width;

				int off = x * 4;
				if (inA && inB)
				{
					int iA = ayA * pxBytesA + axA * 4;
					int iB = ayB * pxBytesB + axB * 4;
					int rB = 255 - pxB[iB + 2], gB = 255 - pxB[iB + 1], bB = 255 - pxB[iB];
					int rA = pxA[iA + 2], gA = pxA[iA + 1], bA = pxA[iA];
					int avgR = (rA + rB) / 2, avgG = (gA + gB) / 2, avgB = (bA + bB) / 2;
					row[off + 2] = (byte)(avgR == 0 ? 255 : Math.Min(255, rA * 255 / avgR));
					row[off + 1] = (byte)(avgG == 0 ? 255 : Math.Min(255, gA * 255 / avgG));
					row[off] = (byte)(avgB == 0 ? 255 : Math.Min(255, bA * 255 / avgB));
					row[off + 3] = 255;
				}
				else if (inA)
				{
					int iA = ayA * pxBytesA + axA * 4;
					row[off] = pxA[iA];
					row[off + 1] = pxA[iA + 1];
					row[off + 2] = pxA[iA + 2];
					row[off + 3] = pxA[iA + 3];
				}
				else if (inB)
				{
					int iB = ayB * pxBytesB + axB * 4;
					row[off] = pxB[iB];
					row[off + 1] = pxB[iB + 1];
					row[off + 2] = pxB[iB + 2];
					row[off + 3] = pxB[iB + 3];
				}
			}

			stream.Write(row, 0, row.Length);
		}

		result.Invalidate();
		return result;
	}
}
